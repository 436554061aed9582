using System;
using System.Globalization;
using GarreLix.Resources.Shared;

// The maker's string-resource store is not part of this project. RDBTextUtils reads keys through
// these types; no store is decoded, so every lookup finds nothing and the caller's default is used.
namespace GarreLix.Resources.Shared
{
    /// <summary>
    /// One localized text of the resource store, keyed by ID and locale.
    /// </summary>
    public class ResStrItem
    {
        public string ID { get; set; }
        public int LocID { get; set; }
        public string Text { get; set; }
        public DateTime LastModified { get; set; }
    }

    public interface IUniResStore
    {
        ResStrItem GetText(ResStrItem id);
    }
}

namespace GarreLix.Resources.Storage
{
    /// <summary>
    /// Reader of a resource store file. No store is decoded: GetText finds no item.
    /// </summary>
    public class UniResStoreLiteReader : IUniResStore
    {
        public static UniResStoreLiteReader Load(string path, CultureInfo[] cultures, bool readOnly)
        {
            return new UniResStoreLiteReader();
        }

        public ResStrItem GetText(ResStrItem id)
        {
            return null;
        }

        public void ShutDown()
        {
        }
    }
}
