/*
 * Holds the three optional foreign-key filters that narrow an announcement set, plus an item
 * count. It derives a cache key from them and compares two constraint objects by their key values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable, DataContract]
    public class AnnouncementSetConstraints
    {
        /// <summary>
        /// Cached after the first read, so later changes to the three wraps do not change the
        /// returned key.
        /// </summary>
        private string _cacheKey = null;
        public string CacheKey
        {
            get
            {
                if (_cacheKey == null)
                {
                    // An unset wrap contributes an empty segment, so with all three unset the key
                    // is "___"; segment order is application, created user, then group.
                    _cacheKey = (ApplicationIDWrap != null ? ApplicationIDWrap.CacheKey : "") + "_" +
                                (CreatedUserIDWrap != null ? CreatedUserIDWrap.CacheKey : "") + "_" +
                                (GroupIDWrap != null ? GroupIDWrap.CacheKey : "") + "_";
                }
                return _cacheKey;
            }
        }

        private ForeignKeyData<string> _applicationIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap
        {
            get { return _applicationIDWrap; }
            set { _applicationIDWrap = value; }
        }

        private ForeignKeyData<string> _createdUserIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> CreatedUserIDWrap
        {
            get { return _createdUserIDWrap; }
            set { _createdUserIDWrap = value; }
        }

        private ForeignKeyData<string> _groupIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> GroupIDWrap
        {
            get { return _groupIDWrap; }
            set { _groupIDWrap = value; }
        }

        /// <summary>
        /// Not used in CacheKey or IsTheSameAs, so two constraints with different counts still
        /// match.
        /// </summary>
        private int _itemCount = 0;
        [DataMember]
        public int ItemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }

        /// <summary>
        /// Compares only the KeyValue of each of the three wraps, and it reads them on both
        /// objects, so all six wraps must be non-null or the call throws.
        /// </summary>
        public bool IsTheSameAs(AnnouncementSetConstraints constraints)
        {
            return ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue &&
                   CreatedUserIDWrap.KeyValue == constraints.CreatedUserIDWrap.KeyValue &&
                   GroupIDWrap.KeyValue == constraints.GroupIDWrap.KeyValue;
        }
    }
}
