namespace GarreLix.RDB.View.Resources
{
    /// <summary>
    /// Text of the pages. The key is opaque: the caller's default text is returned.
    /// </summary>
    public static class ResourceUtils
    {
        public static string GetString(string key, string defaultStr)
        {
            return defaultStr;
        }
    }
}
