/*
 * Carries the device info names being requested, starting as an empty list.
 */
using System.Collections.Generic;

namespace BelroVan.IPC.Protocol.DeviceInfo
{
    public class GetDeviceInfoRequest
    {
        public List<string> DeviceInfoNames { get; set; } = new List<string>();
    }
}
