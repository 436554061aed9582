namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Marks a repository that can be joined into a query over related sets (SetRefInfo.SetRef).
    /// </summary>
    public interface IJointSet
    {
    }
}
