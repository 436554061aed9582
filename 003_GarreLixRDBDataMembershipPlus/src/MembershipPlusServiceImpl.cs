namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The store every service and controller works on. DepInjectBootstrap.RegisterServices sets
	/// it at start; the services use it unless an instance has its own InstanceRepoFamily.
	/// </summary>
	public static class MembershipPlusServiceImpl
	{
		public static MembershipPlusRepoBase RepoFamily { get; set; }
	}
}
