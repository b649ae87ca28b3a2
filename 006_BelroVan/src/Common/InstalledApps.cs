/*
 * Json.NET maps PreinstalledApps to "preinstalledApp". The list starts empty, not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelroVan.Common
{
    public class InstalledApps
    {
        [JsonProperty("preinstalledApp")]
        public List<string> PreinstalledApps { get; set; } = new List<string>();
    }
}
