/*
 * Groups three foreign-key filters for communications (application, type and user) with a count of
 * matching items. It builds a key string from the filters' own keys and compares two instances by
 * their key values.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Filter constraints for communications by application, type and user, with the number of items
    /// that match.
    /// </summary>
    [Serializable, DataContract]
    public class CommunicationSetConstraints
    {
        private string _cacheKey = null;
        public string CacheKey
        {
            get
            {
                // The key is built once, on first read, and then kept, so replacing a wrap
                // afterwards does not change it. A missing wrap adds an empty segment, so with all
                // three null the key is "___".
                if (_cacheKey == null)
                {
                    _cacheKey = (ApplicationIDWrap != null ? ApplicationIDWrap.CacheKey : "") + "_" +
                                (TypeIDWrap != null ? TypeIDWrap.CacheKey : "") + "_" +
                                (UserIDWrap != null ? UserIDWrap.CacheKey : "") + "_";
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

        private ForeignKeyData<int> _typeIDWrap = null;
        [DataMember]
        public ForeignKeyData<int> TypeIDWrap
        {
            get { return _typeIDWrap; }
            set { _typeIDWrap = value; }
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
        public bool IsTheSameAs(CommunicationSetConstraints constraints)
        {
            // Needs a non-null argument and all three wraps set on both objects, because KeyValue
            // is read from each of the six.
            return ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue &&
                   TypeIDWrap.KeyValue == constraints.TypeIDWrap.KeyValue &&
                   UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue;
        }
    }
}
