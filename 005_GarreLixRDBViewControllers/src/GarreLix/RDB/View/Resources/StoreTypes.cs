/*
 * Defines four int-backed resource store kinds, numbered from zero.
 */
namespace GarreLix.RDB.View.Resources
{
    public enum StoreTypes :int
    {
        CommonShortResources = 0,
        /// <summary>
        /// Implicitly 1, with the next two members 2 and 3.
        /// </summary>
        CommonBlockResources,
        ShortResources,
        BlockResources
    }
}
