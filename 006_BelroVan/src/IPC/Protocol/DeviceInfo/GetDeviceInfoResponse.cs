/*
 * Carries the returned device info items, starting as an empty list.
 */
using System.Collections.Generic;
using BelroVan.Common;

namespace BelroVan.IPC.Protocol.DeviceInfo
{
    public class GetDeviceInfoResponse
    {
        public List<DeviceInfoItem> DeviceInfos { get; set; } = new List<DeviceInfoItem>();
    }
}
