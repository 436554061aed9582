/*
 * Holds a pair of optional foreign-key filters, one on a message and one on a user, plus a match
 * count, all serialized as a data contract. CacheKey joins the two wraps' own keys into a string
 * that is built once and then kept. IsTheSameAs compares the wraps' key values.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Filter constraints for short message audiences by message and user, with the number of
    /// items that match.
    /// </summary>
    [Serializable, DataContract]
    public class ShortMessageAudienceSetConstraints
    {
        /// <summary>
        /// Built on the first read from the wraps as they are at that time and never rebuilt, so
        /// set both wraps before reading it; with both wraps null the key is "__".
        /// </summary>
        private string _cacheKey = null;
        public string CacheKey
        {
            get
            {
                if (_cacheKey == null)
                {
                    _cacheKey = (MsgIDWrap != null ? MsgIDWrap.CacheKey : "") + "_" +
                                (UserIDWrap != null ? UserIDWrap.CacheKey : "") + "_";
                }
                return _cacheKey;
            }
        }

        private ForeignKeyData<string> _msgIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> MsgIDWrap
        {
            get { return _msgIDWrap; }
            set { _msgIDWrap = value; }
        }

        private ForeignKeyData<string> _userIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> UserIDWrap
        {
            get { return _userIDWrap; }
            set { _userIDWrap = value; }
        }

        private int _itemCount = 0;
        [DataMember]
        public int ItemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }

        /// <summary>
        /// Compares only the key values; ItemCount is ignored.
        /// </summary>
        public bool IsTheSameAs(ShortMessageAudienceSetConstraints constraints)
        {
            // Both wraps must be non-null on this object and on the argument, because each
            // KeyValue is read directly.
            return MsgIDWrap.KeyValue == constraints.MsgIDWrap.KeyValue &&
                   UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue;
        }
    }
}
