/*
 * Pairs an install flag with a version string; Version stays null until set.
 */
namespace BelroVan.Common
{
    public class LibraryInfo
    {
        public bool IsInstalled { get; set; }
        public string Version { get; set; }
    }
}
