/*
 * JSON shape written by Program, listing application names under preinstalledApp.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AppNaviDBReader
{
    public class InstalledApps
    {
        [JsonProperty("preinstalledApp")]
        public List<string> PreinstalledApps { get; set; } = new List<string>();
    }
}
