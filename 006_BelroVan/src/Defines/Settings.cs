/*
 * Holds the package family names of companion store apps and the path of the preinstalled-apps
 * list, which sits under the machine-wide application data folder, so every user reads the same
 * file.
 */
using System;
using System.IO;

namespace BelroVan.Defines
{
    public static class Settings
    {
        public const string DranovioSupportPackageFamilyName = "B3CD3740.DranovioSupport_md25j3s46526j";
        public const string PCSettingTool2PackageFamilyName = "B3CD3740.PCSettingTool2_md25j3s46526j";
        public const string PCSettingTool3PackageFamilyName = "B3CD3740.PCSettingTool3_md25j3s46526j";

        /// <summary>
        /// The file AppNaviDBReader writes.
        /// </summary>
        public static readonly string PreinstalledAppsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor", "AICM", "PreinstalledApps.json");
    }
}
