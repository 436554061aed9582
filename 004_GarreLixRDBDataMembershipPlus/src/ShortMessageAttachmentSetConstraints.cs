/*
 * Holds the foreign key that a set of short message attachments is limited to, plus an item count,
 * and derives a cache key from that key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class ShortMessageAttachmentSetConstraints
    {
        #region Public Properties ...
        public string CacheKey
        {
            get
            {
                // Built on first read and then reused, so later changes to MessageIDWrap do not
                // change it; a null wrap gives "_".
                if (_cacheKey == null)
                    _cacheKey = (MessageIDWrap == null ? "" : MessageIDWrap.CacheKey) + "_";

                return _cacheKey;
            }
        }

        [DataMember]
        public ForeignKeyData<string> MessageIDWrap
        {
            get;
            set;
        }

        [DataMember]
        public int ItemCount
        {
            get;
            set;
        }
        #endregion

        #region Constructor ...
        public ShortMessageAttachmentSetConstraints()
        { }
        #endregion

        #region Private Methods ...
        #endregion

        #region Public Methods ...
        #endregion

        /// <summary>
        /// Compares only the key values, not ItemCount; both MessageIDWrap values are dereferenced,
        /// so both must be set.
        /// </summary>
        public bool IsTheSameAs(ShortMessageAttachmentSetConstraints constraints)
        {
            return MessageIDWrap.KeyValue == constraints.MessageIDWrap.KeyValue;
        }
        #region Private Fields ...

        private string _cacheKey = null;
        #endregion
    }
}
