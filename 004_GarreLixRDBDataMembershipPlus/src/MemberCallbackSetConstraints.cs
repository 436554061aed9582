/*
 * Holds one application-and-user combination of foreign-key wraps for filtering member callbacks,
 * and derives a cache key from those wraps on first read.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Filter constraints for member callbacks by application and user, with the number of items
    /// that match.
    /// </summary>
    [Serializable, DataContract]
    public class MemberCallbackSetConstraints
    {
        private string _cacheKey = null;
        /// <summary>
        /// Not a DataMember, so the key is left out of the data contract and is rebuilt from the
        /// wraps when needed.
        /// </summary>
        public string CacheKey
        {
            get
            {
                // The key is built on first read and then kept, so wraps assigned later do not
                // change it. A null wrap gives an empty segment, so with neither wrap set the key
                // is "__".
                if (_cacheKey == null)
                {
                    _cacheKey = (ApplicationIDWrap != null ? ApplicationIDWrap.CacheKey : "") + "_" +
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

        private ForeignKeyData<string> _userIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> UserIDWrap
        {
            get { return _userIDWrap; }
            set { _userIDWrap = value; }
        }

        /// <summary>
        /// Number of items matching this combination of constraints.
        /// </summary>
        private int _itemCount = 0;
        [DataMember]
        public int ItemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }
    }
}
