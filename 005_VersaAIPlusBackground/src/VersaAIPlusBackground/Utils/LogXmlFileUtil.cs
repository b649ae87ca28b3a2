using BelroVan.Defines;
using Microsoft.Win32;

namespace VersaAIPlusBackground.Utils
{
    /// <summary>
    /// The user's switch for writing the XML log file, kept under the product's key in HKCU.
    /// </summary>
    public static class LogXmlFileUtil
    {
        private const string LogXmlFileEnabledValueName = "LogXmlFileEnabled";

        public static bool GetLogXmlFileEnabled()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(AppInfo.AppRegistryRootPath))
            {
                return key?.GetValue(LogXmlFileEnabledValueName) is int enabled && enabled != 0;
            }
        }

        public static void SetLogXmlFileEnabled(bool enabled)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(AppInfo.AppRegistryRootPath))
            {
                key.SetValue(LogXmlFileEnabledValueName, enabled ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
