using BelroVan.Util;

namespace VersaAIPlusBackground.Utils
{
    /// <summary>
    /// The installed library, from the record its installer leaves (as the package checker reads
    /// it).
    /// </summary>
    public static class LibraryHelper
    {
        public static bool IsLAVIEAIPlusLibraryInstalled()
        {
            return !string.IsNullOrEmpty(LibraryVersionUtil.GetInstalledVersion());
        }

        public static string GetLAVIEAIPlusLibraryVersion()
        {
            return LibraryVersionUtil.GetInstalledVersion();
        }
    }
}
