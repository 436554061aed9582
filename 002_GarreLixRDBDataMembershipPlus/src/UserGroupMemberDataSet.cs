namespace GarreLix.RDB.Data.MembershipPlus{
	#region class UserGroupMemberDataSet
	#endregion
}
