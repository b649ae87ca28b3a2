using System.IO;

namespace BelroVan.Defines
{
    public static class AppInfo
    {
        /// <summary>
        /// The store app's process name, as the service's UIMonitor looks for it.
        /// </summary>
        public const string UWPProcessName = "VersaAIPlusUWP";

        /// <summary>
        /// The folder that holds the checkers: the one this library is installed in beside them.
        /// </summary>
        public static readonly string LibraryInstallPath = Path.GetDirectoryName(typeof(AppInfo).Assembly.Location);

        /// <summary>
        /// The product's key under HKLM (and HKCU for the user's settings); the installer creates
        /// it on the devices the app is meant for.
        /// </summary>
        public const string AppRegistryRootPath = @"SOFTWARE\CALTETIX\AICM";

        /// <summary>
        /// The title of the store app's window.
        /// </summary>
        public const string AppWindowName = "VersaAIPlus";
    }
}
