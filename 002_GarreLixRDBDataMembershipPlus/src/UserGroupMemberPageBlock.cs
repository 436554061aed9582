namespace GarreLix.RDB.Data.MembershipPlus{
	#region class UserGroupMemberPageBlock
	#endregion
}
