namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The XML namespace of the data contracts of this data source (the one DataContract gives
    /// by default to the classes of this namespace).
    /// </summary>
    public static class MembershipPlusData
    {
        public const string XMLNamespace = "http://schemas.datacontract.org/2004/07/GarreLix.RDB.Data.MembershipPlus";
    }
}
