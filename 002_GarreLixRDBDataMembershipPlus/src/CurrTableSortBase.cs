/*
 * An abstract SortNode base that requires every subclass to supply a string SetTypeID.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract class CurrTableSortBase : SortNode
    {
        public abstract string SetTypeID { get; }
    }
}
