namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// What callers reach through any entity of the data source: its signature and distinct
    /// strings, and a shallow copy.
    /// </summary>
    public interface IDbEntity
    {
        string SignatureString { get; }
        string DistinctString { get; set; }
        IDbEntity ShallowCopy(bool preserveState);
    }
}
