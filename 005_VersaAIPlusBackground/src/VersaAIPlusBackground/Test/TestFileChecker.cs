using BelroVan.Defines;
using Microsoft.Win32;

namespace VersaAIPlusBackground.Test
{
    public static class TestFileChecker
    {
        /// <summary>
        /// The test switch: HKLM\...\TestMode IsTestFileEnable = 1 lets test files replace real
        /// readings.
        /// </summary>
        public static bool checkTestFileEnable()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(AppInfo.AppRegistryRootPath + @"\TestMode"))
            {
                return key?.GetValue("IsTestFileEnable") is int enabled && enabled == 1;
            }
        }
    }
}
