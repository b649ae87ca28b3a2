/*
 * Answers two pipe requests: one starts the four device monitors, the other returns the device
 * readings named in the request. Initialize hooks both handlers into the pipe server and
 * subscribes to the UI monitor's close event, which stops all monitors again. A device-info
 * request is parsed from JSON, and each name is looked up in a synchronous and an asynchronous map
 * of reader lambdas. Every non-null result becomes a response item. The handler blocks until the
 * readings finish one after another, then serializes the list back to JSON.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelroVan.Common;
using BelroVan.IPC;
using BelroVan.IPC.Protocol.DeviceInfo;
using BelroVan.Util;
using VersaAIPlusLog;
using VersaAIPlusService.Device;
using VersaAIPlusService.Device.Monitor;

namespace VersaAIPlusService.Broker
{
    public class DeviceInfoBroker
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps other code from creating more, so
        /// the two lookup maps are built once.
        /// </summary>
        public static DeviceInfoBroker Instance { get; } = new DeviceInfoBroker();

        private DeviceInfoBroker()
        {
        }

        /// <summary>
        /// Must run before the pipe server dispatches these request types; it returns 0 on every
        /// path that does not throw.
        /// </summary>
        public int Initialize()
        {
            // Closing the UI stops every monitor, including the UI monitor itself; in this class
            // only another StartMonitor request starts them again.
            UIMonitor.Instance.UIClosed += UIMonitor_UIClosed;
            LAPPipeServer.Instance.RegisterHandler(IPCRequestType.StartMonitor, StartMonitorHandler);
            LAPPipeServer.Instance.RegisterHandler(IPCRequestType.GetDeviceInfo, GetDeviceInfoHandler);
            return 0;
        }

        public void StartMonitor()
        {
            // Any monitor that throws leaves the ones after it unstarted; the handler then reports
            // ErrorUnknown.
            PerformanceDataMonitor.Instance.Start();
            WindowsUpdateMonitor.Instance.Start();
            DiskMonitor.Instance.Start();
            UIMonitor.Instance.Start();
        }

        public void StopMonitor()
        {
            // Stops in the same order StartMonitor starts them; an exception from one leaves the
            // later ones running and propagates to the caller, which for UIClosed is whoever
            // raised the event.
            PerformanceDataMonitor.Instance.Stop();
            WindowsUpdateMonitor.Instance.Stop();
            DiskMonitor.Instance.Stop();
            UIMonitor.Instance.Stop();
        }

        private void UIMonitor_UIClosed(object sender, EventArgs e)
        {
            StopMonitor();
        }

        /// <summary>
        /// Any exception from starting monitors becomes ErrorUnknown in the response rather
        /// than escaping to the pipe server.
        /// </summary>
        private IPCResponse StartMonitorHandler(LAPPipeServer sender, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            // Built before the try so the catch can still set an error on it and return it.
            IPCResponse response = IPCResponse.GenerateResponseForRequest(ipcRequest);
            try
            {
                StartMonitor();

                // NoError is set only after all four monitors started without throwing.
                response.Error = IPCError.NoError;
            }
            catch (Exception generalException)
            {
                Logger.Log(generalException, "method exception");
                response.Error = IPCError.ErrorUnknown;
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
            return response;
        }

        /// <summary>
        /// A malformed payload or a failed serialization gives ErrorUnknown with no payload; a
        /// failed single reading only drops that item.
        /// </summary>
        private IPCResponse GetDeviceInfoHandler(LAPPipeServer sender, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            IPCResponse response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                // The payload must parse as a GetDeviceInfoRequest; any parse error lands in the
                // catch below.
                GetDeviceInfoRequest getDeviceInfoRequest = JsonConverter.FromJson<GetDeviceInfoRequest>(ipcRequest.Payload);
                GetDeviceInfoResponse getDeviceInfoResponse = new GetDeviceInfoResponse();

                // GetAwaiter().GetResult() blocks this handler thread until every requested
                // reading has finished, and rethrows the original exception rather than an
                // AggregateException. Items keep request order: for the names ["CpuUsage",
                // "Unknown", "CpuUsage"] the list holds two CpuUsage items, provided both readings
                // return non-null.
                getDeviceInfoResponse.DeviceInfos.AddRange(GetDeviceInfoAsync(getDeviceInfoRequest.DeviceInfoNames).GetAwaiter().GetResult());

                response.Payload = JsonConverter.ToJson(getDeviceInfoResponse);
                response.Error = IPCError.NoError;
            }
            catch (Exception generalException)
            {
                Logger.Log(generalException, "method exception");
                response.Error = IPCError.ErrorUnknown;
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
            return response;
        }

        /// <summary>
        /// Awaits each asynchronous reader before moving to the next name, so readings run one
        /// after another, not in parallel. A null list gives an empty result, names found in
        /// neither map are skipped without a log entry, and a repeated name is read and added
        /// again.
        /// </summary>
        private async Task<List<DeviceInfoItem>> GetDeviceInfoAsync(List<string> deviceInfoNames)
        {
            List<DeviceInfoItem> infoItems = new List<DeviceInfoItem>();

            if (deviceInfoNames != null)
            {
                // A null name makes TryGetValue throw outside the per-item try blocks, so it fails
                // the whole request with ErrorUnknown.
                foreach (string name in deviceInfoNames)
                {
                    // 同步实现的device info接口
                    if (deviceInfoSyncApiMap.TryGetValue(name, out Func<object> getInfoApiSync))
                    {
                        try
                        {
                            Logger.Log(Logger.LogSeverity.Info, $"get device info:{name} begin");
                            object value = getInfoApiSync();
                            Logger.Log(Logger.LogSeverity.Info, $"get device info:{name} end, value:{value}");
                            // Null readings are omitted, so the caller cannot tell a null result
                            // from an unknown name.
                            if (value != null)
                            {
                                // The third argument is the runtime type of the value; for a boxed
                                // value type such as an int reading it is Int32, not object.
                                DeviceInfoItem item = new DeviceInfoItem(name, value, value.GetType());
                                infoItems.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex, $"get device info:{name} fail");
                        }
                    }

                    // 异步实现的device info接口
                    if (deviceInfoAsyncApiMap.TryGetValue(name, out Func<Task<object>> getInfoApiAsync))
                    {
                        // Checked even when the synchronous map matched, so a name present in both
                        // maps would produce two items; the current keys do not overlap.
                        try
                        {
                            Logger.Log(Logger.LogSeverity.Info, $"get device info:{name} begin");
                            object value = await getInfoApiAsync();
                            Logger.Log(Logger.LogSeverity.Info, $"get device info:{name} end, value:{value}");
                            if (value != null)
                            {
                                DeviceInfoItem item = new DeviceInfoItem(name, value, value.GetType());
                                infoItems.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex, $"get device info:{name} fail");
                        }
                    }
                }
            }
            return infoItems;
        }

        /// <summary>
        /// Each lambda awaits the manager's task and returns its result as object, boxing value
        /// types, so one delegate type fits every reader. The manager is called only when its name
        /// is requested. Keys match case-sensitively under the default string comparer.
        /// </summary>
        private Dictionary<string, Func<Task<object>>> deviceInfoAsyncApiMap = new Dictionary<string, Func<Task<object>>>() {
            { "BLEMouseBatteryLevelInfo", async () => { return await DeviceInfoManager.Instance.GetBLEMouseBatteryLevelInfoAsync(); } },
            { "HasLowBatteryMouse",async () => { return await DeviceInfoManager.Instance.HasLowBatteryMouseAsync(); } },
            { "WlanRadioState", async () => { return await DeviceInfoManager.Instance.GetWlanRadioStateAsync(); } },
            { "WindowsUpdateModuleCount", async () => { return await DeviceInfoManager.Instance.GetWindowsUpdateModuleCountAsync(); } },
            { "CpuUsage", async () => { return await DeviceInfoManager.Instance.GetCpuUsageAsync(); } },
            { "IsCpuUsageTooHigh", async () => { return await DeviceInfoManager.Instance.IsCpuUsageTooHighAsync(); } },
            { "MemoryUsage", async () => { return await DeviceInfoManager.Instance.GetMemoryUsageAsync(); } },
            { "IsMemoryUsageTooHigh", async () => { return await DeviceInfoManager.Instance.IsMemoryUsageTooHighAsync(); } }
        };

        /// <summary>
        /// Same scheme for readers that return directly; they run on the handler thread, before the
        /// asynchronous map is checked for the same name.
        /// </summary>
        private Dictionary<string, Func<object>> deviceInfoSyncApiMap = new Dictionary<string, Func<object>>() {
            { "BatteryErrorState", () => { return DeviceInfoManager.Instance.GetBatteryErrorState(); } },
            { "HasKeyboardDevice", () => { return DeviceInfoManager.Instance.HasKeyboardDevice(); } },
            { "IsConnectToInternet", () => { return DeviceInfoManager.Instance.IsConnectToInternet(); } },
            { "WlanSignalQuality", () => { return DeviceInfoManager.Instance.GetWlanSignalQuality(); } },
            { "IsPoorWlanSignal", () => { return DeviceInfoManager.Instance.IsPoorWlanSignal(); } },
            { "AirplaneModeState", () => { return DeviceInfoManager.Instance.GetAirplaneModeState(); } },
            { "LastShutdownType", () => { return DeviceInfoManager.Instance.GetLastShutdownType(); } },
            { "FastStartupState", () => { return DeviceInfoManager.Instance.GetFastStartupState(); } },
            { "Brightness", () => { return DeviceInfoManager.Instance.GetBrightness(); } },
            { "IsBrightnessTooLow", () => { return DeviceInfoManager.Instance.IsBrightnessTooLow(); } },
            { "HasCATERR", () => { return DeviceInfoManager.Instance.HasCATERR(); } },
            { "SystemDiskInfo", () => { return DeviceInfoManager.Instance.GetSystemDiskInfo(); } },
            { "IsSystemDiskSpaceNotEnough", () => { return DeviceInfoManager.Instance.IsSystemDiskSpaceNotEnough(); } },
            { "DiskSmartInfo", () => { return DeviceInfoManager.Instance.GetDiskSmartInfo(); } },
            { "IsHDDBadSectorWarning", () => { return DeviceInfoManager.Instance.IsHDDBadSectorWarning(); } },
            { "IsHDDBadSectorIncreasing", () => { return DeviceInfoManager.Instance.IsHDDBadSectorIncreasing(); } },
            { "IsHDDPowerOnHoursTooLong", () => { return DeviceInfoManager.Instance.IsHDDPowerOnHoursTooLong(); } },
            { "IsHDDReadErrorIncreasing", () => { return DeviceInfoManager.Instance.IsHDDReadErrorIncreasing(); } },
            { "IsHDDWriteCountTooHigh", () => { return DeviceInfoManager.Instance.IsHDDWriteCountTooHigh(); } },
            { "RemovableDiskInfo", () => { return DeviceInfoManager.Instance.GetRemovableDiskInfo(); } },
            { "OSVersion", () => { return DeviceInfoManager.Instance.GetOSVersionInfo(); } },
            { "IsCDRomSupported", () => { return DeviceInfoManager.Instance.IsCDRomSupported(); } },
            { "IsCDRomReady", () => { return DeviceInfoManager.Instance.IsCDRomReady(); } }
        };
    }
}
