#region UsingStatement


#endregion UsingStatement

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class EventCalendarRepoBase :
	IJointSet
	{
	}
}
