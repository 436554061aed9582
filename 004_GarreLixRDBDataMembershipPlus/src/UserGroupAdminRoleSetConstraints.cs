/*
 * Pairs a string-keyed group wrapper and an int-keyed role wrapper with an item count. CacheKey
 * joins the two wrappers' own cache keys, each followed by an underscore. IsTheSameAs matches two
 * instances by the wrappers' KeyValue.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class UserGroupAdminRoleSetConstraints
    {
		private string _cacheKey = null;
		public string CacheKey {
			get {
				// Computed once and then kept, so later changes to either wrapper do not refresh
				// it; a null wrapper adds an empty part, so two null wrappers give "__".
				if(_cacheKey == null)
					_cacheKey = (GroupIDWrap != null ? GroupIDWrap.CacheKey : "") + "_" 
							+ (RoleIDWrap != null ? RoleIDWrap.CacheKey : "") + "_";
				return _cacheKey;
			}
		}
        // OperationType="User", EndUserEditable="False", InDatabase="True"
        [DataMember]
        public ForeignKeyData<string> GroupIDWrap { get; set; }

        // OperationType="User", EndUserEditable="False", InDatabase="True"
        [DataMember]
        public ForeignKeyData<int> RoleIDWrap { get; set; }

		[DataMember]
		public int ItemCount { get; set; }

        #region Public methods

        public bool IsTheSameAs(UserGroupAdminRoleSetConstraints constraints)
        {
			// Needs constraints and all four wrappers to be non-null.
			return GroupIDWrap.KeyValue == constraints.GroupIDWrap.KeyValue
					&& RoleIDWrap.KeyValue == constraints.RoleIDWrap.KeyValue;
        }
        #endregion // Public methods
    }
}
