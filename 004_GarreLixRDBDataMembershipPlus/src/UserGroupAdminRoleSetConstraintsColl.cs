/*
 * Groups a long total count, a next-page identifier string and an array of
 * UserGroupAdminRoleSetConstraints items for data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
	public class UserGroupAdminRoleSetConstraintsColl
	{
		[DataMember]
        public long AllCounts { get; set; }
		[DataMember]
        public string NextPageId { get; set; }
		[DataMember]
        public UserGroupAdminRoleSetConstraints[] AvailableOnes { get; set; }
	}
}
