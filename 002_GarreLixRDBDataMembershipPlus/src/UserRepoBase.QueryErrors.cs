using System;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserRepoBase
	{
		public abstract partial class QueryProvider : QueryProviderBase
		{
			/// <summary>
			/// The last error a query step failed with.
			/// </summary>
			protected Exception _unkError = null;

			/// <summary>
			/// Records a known query error and reports the step as failed.
			/// </summary>
			protected bool Extract(Exception e)
			{
				_unkError = e;
				return false;
			}
		}
	}

	/// <summary>
	/// Error raised by the shared query code (stand-in for the maker's library type of this name; only
	/// what the user query providers catch).
	/// </summary>
	public class SCommonError : Exception
	{
	}
}

namespace GarreLix.RDB.Data.MembershipPlus.Exceptions
{
	/// <summary>
	/// Server-side error (stand-in for the maker's library type of this name; only what the user
	/// query providers catch).
	/// </summary>
	public class ServerError : Exception
	{
	}
}
