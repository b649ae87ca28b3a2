using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("Machine")]
    public class AppNaviDBReaderTests
    {
        [Fact]
        public void MainReplacesTheFileWithTheAppList()
        {
            // The file the background app reads.
            var path = BelroVan.Defines.Settings.PreinstalledAppsPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "old");
            AppNaviDBReader.Program.Main();
            var json = JObject.Parse(File.ReadAllText(path));
            // No database can be opened here, so the list is empty.
            Assert.Empty((JArray)json["preinstalledApp"]);
        }
    }
}
