using System;
using Microsoft.Win32;

namespace BelroVan.Util
{
    /// <summary>
    /// The installed library's version, as its installer records it in the uninstall entry.
    /// </summary>
    public static class LibraryVersionUtil
    {
        public const string LibraryUninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\VersaAIPlusLibrary_is1";

        /// <summary>
        /// The recorded version text, or null when the library is not installed.
        /// </summary>
        public static string GetInstalledVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(LibraryUninstallKeyPath))
            {
                return key?.GetValue("DisplayVersion") as string;
            }
        }

        /// <summary>
        /// 0.0.0.0 when no library is installed, so any installer is newer.
        /// </summary>
        public static AppVersion GetLibraryVersion()
        {
            var version = GetInstalledVersion();
            return new AppVersion(string.IsNullOrEmpty(version) ? new Version(0, 0, 0, 0) : new Version(version));
        }
    }
}
