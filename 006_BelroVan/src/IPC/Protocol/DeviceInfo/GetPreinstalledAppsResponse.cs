/*
 * Carries the names of preinstalled apps, starting as an empty list.
 */
using System.Collections.Generic;

namespace BelroVan.IPC.Protocol.DeviceInfo
{
    public class GetPreinstalledAppsResponse
    {
        public List<string> PreinstalledApps { get; set; } = new List<string>();
    }
}
