/*
 * Locates and deserializes the test JSON files that stand in for real readings; the existence
 * checks and the loaders share one path builder, so callers check existence before loading.
 */
using System.IO;
using BelroVan.Common;
using BelroVan.Util;
using Windows.Storage;

namespace VersaAIPlusBackground.Test
{
    /// <summary>
    /// Test files in the app's local folder, under Test: DeviceInfo.json (a TestDeviceInfo) and
    /// InstalledApps.json (an InstalledApps).
    /// </summary>
    public class TestFileLoader
    {
        public static TestFileLoader Instance { get; } = new TestFileLoader();

        private TestFileLoader()
        {
        }

        private static string TestFilePath(string fileName)
        {
            // ApplicationData.Current works only in a process with package identity; elsewhere it
            // throws.
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, "Test", fileName);
        }

        public bool IsDeviceInfoTestFileExist()
        {
            return File.Exists(TestFilePath("DeviceInfo.json"));
        }

        public bool IsInstalledAppsTestFileExist()
        {
            return File.Exists(TestFilePath("InstalledApps.json"));
        }

        public TestDeviceInfo LoadDeviceInfo()
        {
            // File.ReadAllText throws FileNotFoundException for a missing file, hence the
            // existence check first.
            return File.ReadAllText(TestFilePath("DeviceInfo.json")).FromJson<TestDeviceInfo>();
        }

        public InstalledApps LoadPreinstalledApps()
        {
            return File.ReadAllText(TestFilePath("InstalledApps.json")).FromJson<InstalledApps>();
        }
    }
}
