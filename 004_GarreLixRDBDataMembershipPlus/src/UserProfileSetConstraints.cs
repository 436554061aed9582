/*
 * Holds a UserProfile set filter made of three foreign-key wrappers for the application ID, type
 * ID and user ID, with an item count, plus a collection type carrying a total count, a next-page
 * id and the available constraint sets. CacheKey joins the wrappers' own keys with underscores.
 * IsTheSameAs compares the three key values.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Runtime.Serialization.Json;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable][DataContract()]
    public partial class UserProfileSetConstraints
    {
        string _cacheKey = null;
        public string CacheKey
        {
            get
            {
                // Built once on first read and then cached, so later changes to the wrappers do
                // not change it. A null wrapper contributes an empty part, so with all three null
                // the key is "___".
                if (_cacheKey == null){
                    _cacheKey =
                    (ApplicationIDWrap != null ? ApplicationIDWrap.CacheKey : "") + "_" +
                    (TypeIDWrap != null ? TypeIDWrap.CacheKey : "") + "_" +
                    (UserIDWrap != null ? UserIDWrap.CacheKey : "") + "_" ;
                }
                return _cacheKey;
            }
        }

        ForeignKeyData<string> _ApplicationIDWrap;
        [DataMember()]
        public ForeignKeyData<string> ApplicationIDWrap
        {
            get { return _ApplicationIDWrap; }
            set { _ApplicationIDWrap = value; }
        }

        ForeignKeyData<int> _TypeIDWrap;
        [DataMember()]
        public ForeignKeyData<int> TypeIDWrap
        {
            get { return _TypeIDWrap; }
            set { _TypeIDWrap = value; }
        }

        ForeignKeyData<string> _UserIDWrap;
        [DataMember()]
        public ForeignKeyData<string> UserIDWrap
        {
            get { return _UserIDWrap; }
            set { _UserIDWrap = value; }
        }

        int _ItemCount;
        [DataMember()]
        public int ItemCount
        {
            get { return _ItemCount; }
            set { _ItemCount = value; }
        }

        public bool IsTheSameAs(UserProfileSetConstraints constraints)
        {
            // All three wrappers must be non-null on both sides, or this throws. ItemCount is not
            // compared, and each == follows whatever KeyValue's declared type defines.
            return
            ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue &&
            TypeIDWrap.KeyValue == constraints.TypeIDWrap.KeyValue &&
            UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue ;

        }
    }

    [Serializable][DataContract()]
    public partial class UserProfileSetConstraintsColl {
        long _AllCounts;

        [DataMember()]
        public long AllCounts
        {
            get { return _AllCounts; }
            set { _AllCounts = value; }
        }

        /// <summary>
        /// Identifier of the next page of constraint sets, kept as text.
        /// </summary>
        string _NextPageId;

        [DataMember()]
        public string NextPageId
        {
            get { return _NextPageId; }
            set { _NextPageId = value; }
        }

        UserProfileSetConstraints[] _availableOnes;
        [DataMember()]
        public UserProfileSetConstraints[] AvailableOnes {
            get { return _availableOnes; }
            set { _availableOnes = value; }
        }     
    }

}
