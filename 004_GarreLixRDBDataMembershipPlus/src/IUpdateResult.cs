namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The result of updating one entity (the XUpdateResult classes).
    /// </summary>
    public interface IUpdateResult
    {
    }
}
