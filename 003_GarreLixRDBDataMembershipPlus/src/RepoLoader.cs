namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Prepares the store for the operation the context is about to run.
	/// </summary>
	public static class RepoLoader
	{
		public static void SetupRepoDatabase(CallContext cntx, MembershipPlusRepoBase db)
		{
			db.InitOperationContext(cntx);
		}
	}
}
