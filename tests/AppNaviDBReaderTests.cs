using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class AppNaviDBReaderTests
    {
        [Fact]
        public void MainReplacesTheFileWithTheAppList()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor", "AICM", "PreinstalledApps.json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "old");
            AppNaviDBReader.Program.Main();
            var json = JObject.Parse(File.ReadAllText(path));
            // No database can be opened here, so the list is empty.
            Assert.Empty((JArray)json["preinstalledApp"]);
        }
    }
}
