/*
 * Describes constraints on the MemberNotification set through three ForeignKeyData wraps plus an
 * item count. CacheKey and IsTheSameAs both work from the three wraps only.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class MemberNotificationSetConstraints
    {
        private ForeignKeyData<string> _applicationIDWrap;
        private ForeignKeyData<int> _typeIDWrap;
        private ForeignKeyData<string> _userIDWrap;
        private int _itemCount;
        /// <summary>
        /// Null means the key has not been built yet; once it is built, it is kept.
        /// </summary>
        private string _cacheKey = null;

        public string CacheKey
        {
            get
            {
                if (this._cacheKey == null)
                {
                    // Each part is the wrap's CacheKey, or empty text when that wrap is null,
                    // followed by an underscore, so with all three wraps null the key is "___".
                    // Because the key is stored after the first read, later changes to the wraps
                    // do not alter it.
                    this._cacheKey = ((((((this.ApplicationIDWrap != null) ? this.ApplicationIDWrap.CacheKey : "") + "_") + ((this.TypeIDWrap != null) ? this.TypeIDWrap.CacheKey : "") + "_") + ((this.UserIDWrap != null) ? this.UserIDWrap.CacheKey : "") + "_"));
                }
                return this._cacheKey;
            }
        }

        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get => 
            this._applicationIDWrap;
            set => 
                this._applicationIDWrap = value;
        }

        [DataMember]
        public ForeignKeyData<int> TypeIDWrap { get => 
            this._typeIDWrap;
            set => 
                this._typeIDWrap = value;
        }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get => 
            this._userIDWrap;
            set => 
                this._userIDWrap = value;
        }

        [DataMember]
        public int ItemCount { get => 
            this._itemCount;
            set => 
                this._itemCount = value;
        }

        /// <summary>
        /// Compares only the KeyValue of each of the three wraps and ignores ItemCount. All six
        /// wraps must be non-null, because none of them is checked before access.
        /// </summary>
        public bool IsTheSameAs(MemberNotificationSetConstraints constraints) => 
            ((this.ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue) && ((this.TypeIDWrap.KeyValue == constraints.TypeIDWrap.KeyValue) && (this.UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue)));
    }
}
