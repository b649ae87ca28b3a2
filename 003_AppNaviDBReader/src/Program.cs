/*
 * Exports the application names from the Access database into PreinstalledApps.json under the
 * common application data folder. Main deletes any earlier file first, so a failure before the
 * write leaves no file rather than stale data; every exception is swallowed and the connection is
 * closed in finally. When the database cannot be opened, an empty list is still written.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace AppNaviDBReader
{
    public static class Program
    {
        private static readonly string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor", "AICM");
        private static readonly string PreinstalledAppsFileName = "PreinstalledApps.json";
        private static readonly string PreinstalledAppsFilePath = Path.Combine(AppDataPath, PreinstalledAppsFileName);

        [STAThread]
        public static void Main()
        {
            try
            {
                if (!Directory.Exists(AppDataPath))
                {
                    Directory.CreateDirectory(AppDataPath);
                }

                if (File.Exists(PreinstalledAppsFilePath))
                {
                    File.Delete(PreinstalledAppsFilePath);
                }

                DBManage.Instance.Initialize();

                var appList = DBManage.Instance.GetAllApps();
                var json = ToJson(new InstalledApps { PreinstalledApps = appList });
                File.WriteAllText(PreinstalledAppsFilePath, json, Encoding.UTF8);
            }
            catch (Exception)
            {
                ;
            }
            finally
            {
                // Runs even when Initialize threw; CloseDB does nothing when no connection was
                // opened.
                DBManage.Instance.Finialize();
            }
        }

        private static string ToJson(object obj)
        {
            var setting = new JsonSerializerSettings { Formatting = Formatting.Indented };
            return JsonConvert.SerializeObject(obj, setting);
        }
    }
}
