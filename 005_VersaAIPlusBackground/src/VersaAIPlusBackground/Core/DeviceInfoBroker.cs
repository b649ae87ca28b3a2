/*
 * Answers device-information and preinstalled-app requests that arrive through IPCBroker, and
 * sends its own requests to the service process over a named pipe. Initialize registers the two
 * handlers. Each handler decodes the request, fills a response from test-file data or from live
 * collection, and then tries to send a response back; if building the response threw, that
 * response carries ErrorUnknown. For live device info, names listed in
 * DeviceInfoName.SystemPermissionInfos go to the service, and the rest are read locally through
 * DeviceInfoManager. The two result sets are then merged. StartDeviceInfoMonitor is a separate
 * one-shot StartMonitor request to the service that returns only a success flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using BelroVan.Common;
using BelroVan.IPC;
using BelroVan.IPC.NamedPipe;
using BelroVan.IPC.Protocol.DeviceInfo;
using BelroVan.Util;
using BelroVan.Defines;
using VersaAIPlusBackground.Device;
using VersaAIPlusBackground.Test;
using VersaAIPlusLog;

namespace VersaAIPlusBackground.Core
{
    /// <summary>
    /// Process-wide singleton that turns requested device-info names into DeviceInfoItem lists, and
    /// sends the IPC replies for GetDeviceInfo and GetPreinstalledApps.
    /// </summary>
    public class DeviceInfoBroker
    {
        /// <summary>
        /// Created eagerly by the static initializer, so Instance never returns null and needs no
        /// locking.
        /// </summary>
        private static DeviceInfoBroker instance = new DeviceInfoBroker();

        /// <summary>
        /// Maps each name that a test file can answer to a getter on the loaded TestDeviceInfo. A
        /// requested name missing here gets no item when test data is in use. This map has more
        /// names than deviceInfoMap, for example BatteryErrorState, which the live path can only
        /// answer through the service.
        /// </summary>
        private static Dictionary<string, Func<TestDeviceInfo, Object>> TestDeviceInfoMap = new Dictionary<string, Func<TestDeviceInfo, Object>>() {
            { DeviceInfoName.Model1, (TestDeviceInfo di) => di.Model1 },
            { DeviceInfoName.Model11, (TestDeviceInfo di) => di.Model11 },
            { DeviceInfoName.DeviceType, (TestDeviceInfo di) => di.DeviceType },
            { DeviceInfoName.BatteryErrorState, (TestDeviceInfo di) => di.BatteryErrorState },
            { DeviceInfoName.ACAdapterState, (TestDeviceInfo di) => di.ACAdapterState },
            { DeviceInfoName.BatteryChargeThresholdInfo, (TestDeviceInfo di) => di.BatteryChargeThresholdInfo },
            { DeviceInfoName.BatteryHealth, (TestDeviceInfo di) => di.BatteryHealth },
            { DeviceInfoName.IsACAdapterNoCharging, (TestDeviceInfo di) => di.IsACAdapterNoCharging },
            { DeviceInfoName.IsPeakShiftActived, (TestDeviceInfo di) => di.IsPeakShiftActived },
            { DeviceInfoName.IsBatteryDegraded, (TestDeviceInfo di) => di.IsBatteryDegraded },
            { DeviceInfoName.FilterkeyState, (TestDeviceInfo di) => di.FilterkeyState },
            { DeviceInfoName.NumLockState, (TestDeviceInfo di) => di.NumLockState },
            { DeviceInfoName.CapsLockState, (TestDeviceInfo di) => di.CapsLockState },
            { DeviceInfoName.IsEnglishKeyboardLayout, (TestDeviceInfo di) => di.IsEnglishKeyboardLayout },
            { DeviceInfoName.HasKeyboardDevice, (TestDeviceInfo di) => di.HasKeyboardDevice },
            { DeviceInfoName.PrimaryMouseButtonState, (TestDeviceInfo di) => di.PrimaryMouseButtonState },
            { DeviceInfoName.BLEMouseBatteryLevelInfo, (TestDeviceInfo di) => di.BLEMouseBatteryLevelInfo },
            { DeviceInfoName.HasLowBatteryMouse, (TestDeviceInfo di) => di.HasLowBatteryMouse },
            { DeviceInfoName.IsConnectToInternet, (TestDeviceInfo di) => di.IsConnectToInternet },
            { DeviceInfoName.WlanSignalQuality, (TestDeviceInfo di) => di.WlanSignalQuality },
            { DeviceInfoName.IsPoorWlanSignal, (TestDeviceInfo di) => di.IsPoorWlanSignal },
            { DeviceInfoName.AirplaneModeState, (TestDeviceInfo di) => di.AirplaneModeState },
            { DeviceInfoName.WlanRadioState, (TestDeviceInfo di) => di.WlanRadioState },
            { DeviceInfoName.DRANOVIOWizUpdateModuleCount, (TestDeviceInfo di) => di.DRANOVIOWizUpdateModuleCount },
            { DeviceInfoName.WindowsUpdateModuleCount, (TestDeviceInfo di) => di.WindowsUpdateModuleCount },
            { DeviceInfoName.LastShutdownType, (TestDeviceInfo di) => di.LastShutdownType },
            { DeviceInfoName.FastStartupState, (TestDeviceInfo di) => di.FastStartupState },
            { DeviceInfoName.CpuUsage, (TestDeviceInfo di) => di.CpuUsage },
            { DeviceInfoName.IsCpuUsageTooHigh, (TestDeviceInfo di) => di.IsCpuUsageTooHigh },
            { DeviceInfoName.MemoryUsage, (TestDeviceInfo di) => di.MemoryUsage },
            { DeviceInfoName.IsMemoryUsageTooHigh, (TestDeviceInfo di) => di.IsMemoryUsageTooHigh },
            { DeviceInfoName.VisualEffectsState, (TestDeviceInfo di) => di.VisualEffectsState },
            { DeviceInfoName.IsColorFilterEnabled, (TestDeviceInfo di) => di.IsColorFilterEnabled },
            { DeviceInfoName.Brightness, (TestDeviceInfo di) => di.Brightness },
            { DeviceInfoName.IsBrightnessTooLow, (TestDeviceInfo di) => di.IsBrightnessTooLow },
            { DeviceInfoName.VolumeLevel, (TestDeviceInfo di) => di.VolumeLevel },
            { DeviceInfoName.IsVolumeTooHigh, (TestDeviceInfo di) => di.IsVolumeTooHigh },
            { DeviceInfoName.IsVolumeTooLow, (TestDeviceInfo di) => di.IsVolumeTooLow },
            { DeviceInfoName.MuteState, (TestDeviceInfo di) => di.MuteState },
            { DeviceInfoName.SoundDeviceState, (TestDeviceInfo di) => di.SoundDeviceState },
            { DeviceInfoName.EarphoneState, (TestDeviceInfo di) => di.EarphoneState },
            { DeviceInfoName.MicMuteState, (TestDeviceInfo di) => di.MicMuteState },
            { DeviceInfoName.MicDeviceCount, (TestDeviceInfo di) => di.MicDeviceCount },
            { DeviceInfoName.IsMicDisabled, (TestDeviceInfo di) => di.IsMicDisabled },
            { DeviceInfoName.HasCATERR, (TestDeviceInfo di) => di.HasCATERR },
            { DeviceInfoName.SystemDiskInfo, (TestDeviceInfo di) => di.SystemDiskInfo },
            { DeviceInfoName.IsSystemDiskSpaceNotEnough, (TestDeviceInfo di) => di.IsSystemDiskSpaceNotEnough },
            { DeviceInfoName.DiskSmartInfo, (TestDeviceInfo di) => di.DiskSmartInfo },
            { DeviceInfoName.IsHDDBadSectorWarning, (TestDeviceInfo di) => di.IsHDDBadSectorWarning },
            { DeviceInfoName.IsHDDBadSectorIncreasing, (TestDeviceInfo di) => di.IsHDDBadSectorIncreasing },
            { DeviceInfoName.IsHDDPowerOnHoursTooLong, (TestDeviceInfo di) => di.IsHDDPowerOnHoursTooLong },
            { DeviceInfoName.IsHDDReadErrorIncreasing, (TestDeviceInfo di) => di.IsHDDReadErrorIncreasing },
            { DeviceInfoName.IsHDDWriteCountTooHigh, (TestDeviceInfo di) => di.IsHDDWriteCountTooHigh },
            { DeviceInfoName.TouchpadState, (TestDeviceInfo di) => di.TouchpadState },
            { DeviceInfoName.TouchpadGesturesState, (TestDeviceInfo di) => di.TouchpadGesturesState },
            { DeviceInfoName.IsTouchpadExist, (TestDeviceInfo di) => di.IsTouchpadExist },
            { DeviceInfoName.OSVersion, (TestDeviceInfo di) => di.OSVersion },
            { DeviceInfoName.IsCDRomSupported, (TestDeviceInfo di) => di.IsCDRomSupported },
            { DeviceInfoName.IsCDRomReady, (TestDeviceInfo di) => di.IsCDRomReady },
            { DeviceInfoName.AppNameList, (TestDeviceInfo di) => di.AppNameList },
            { DeviceInfoName.IsScrollLockOn, (TestDeviceInfo di) => di.IsScrollLockOn },
            { DeviceInfoName.RemovableDiskInfo, (TestDeviceInfo di) => di.RemovableDiskInfo },
            { DeviceInfoName.MonitorInfo, (TestDeviceInfo di) => di.MonitorInfo },
        };

        /// <summary>
        /// Names that are collected locally in this process. Each lambda looks up
        /// DeviceInfoManager.Instance only when it is invoked, so nothing is queried until a
        /// request asks for that name. A live name that is neither here nor in
        /// SystemPermissionInfos gets no item.
        /// </summary>
        private Dictionary<string, Func<Object>> deviceInfoMap = new Dictionary<string, Func<object>>
            {
                { DeviceInfoName.Model1, () => DeviceInfoManager.Instance.GetModel1() },
                { DeviceInfoName.Model11, () => DeviceInfoManager.Instance.GetModel11() },
                { DeviceInfoName.DeviceType, () => DeviceInfoManager.Instance.GetDeviceType() },
                { DeviceInfoName.ACAdapterState, () => DeviceInfoManager.Instance.GetACAdapterState() },
                { DeviceInfoName.BatteryChargeThresholdInfo, () => DeviceInfoManager.Instance.GetBatteryChargeThresholdInfo() },
                { DeviceInfoName.BatteryHealth, () => DeviceInfoManager.Instance.GetBatteryHealth() },
                { DeviceInfoName.IsACAdapterNoCharging, () => DeviceInfoManager.Instance.IsACAdapterNoCharging() },
                { DeviceInfoName.IsPeakShiftActived, () => DeviceInfoManager.Instance.IsPeakShiftActived() },
                { DeviceInfoName.IsBatteryDegraded, () => DeviceInfoManager.Instance.IsBatteryDegraded() },
                { DeviceInfoName.FilterkeyState, () => DeviceInfoManager.Instance.GetFilterkeyState() },
                { DeviceInfoName.NumLockState, () => DeviceInfoManager.Instance.GetNumLockState() },
                { DeviceInfoName.CapsLockState, () => DeviceInfoManager.Instance.GetCapsLockState() },
                { DeviceInfoName.IsEnglishKeyboardLayout, () => DeviceInfoManager.Instance.IsEnglishKeyboardLayout() },
                { DeviceInfoName.HasKeyboardDevice, () => DeviceInfoManager.Instance.HasKeyboardDevice() },
                { DeviceInfoName.IsScrollLockOn, () => DeviceInfoManager.Instance.IsScrollLockOn() },
                { DeviceInfoName.PrimaryMouseButtonState, () => DeviceInfoManager.Instance.GetPrimaryMouseButtonState() },
                { DeviceInfoName.VisualEffectsState, () => DeviceInfoManager.Instance.GetVisualEffectsState() },
                { DeviceInfoName.DRANOVIOWizUpdateModuleCount, () => DeviceInfoManager.Instance.GetDRANOVIOWizUpdateModuleCount() },
                { DeviceInfoName.IsColorFilterEnabled, () => DeviceInfoManager.Instance.IsColorFilterEnabled() },
                { DeviceInfoName.MonitorInfo, () => DeviceInfoManager.Instance.GetMonitorInfo() },
                { DeviceInfoName.VolumeLevel, () => DeviceInfoManager.Instance.GetVolumeLevel() },
                { DeviceInfoName.IsVolumeTooHigh, () => DeviceInfoManager.Instance.IsVolumeTooHigh() },
                { DeviceInfoName.IsVolumeTooLow, () => DeviceInfoManager.Instance.IsVolumeTooLow() },
                { DeviceInfoName.MuteState, () => DeviceInfoManager.Instance.GetMuteState() },
                { DeviceInfoName.SoundDeviceState, () => DeviceInfoManager.Instance.GetSoundDeviceState() },
                { DeviceInfoName.EarphoneState, () => DeviceInfoManager.Instance.GetEarphoneState() },
                { DeviceInfoName.MicMuteState, () => DeviceInfoManager.Instance.GetMicMuteState() },
                { DeviceInfoName.MicDeviceCount, () => DeviceInfoManager.Instance.GetMicDeviceCount() },
                { DeviceInfoName.IsMicDisabled, () => DeviceInfoManager.Instance.IsMicDisabled() },
                { DeviceInfoName.TouchpadState, () => DeviceInfoManager.Instance.GetTouchpadState() },
                { DeviceInfoName.TouchpadGesturesState, () => DeviceInfoManager.Instance.GetTouchpadGesturesState() },
                { DeviceInfoName.IsTouchpadExist, () => DeviceInfoManager.Instance.IsTouchpadExist() },
                { DeviceInfoName.AppNameList, () => DeviceInfoManager.Instance.GetAppNameList() },
            };

        /// <summary>
        /// Private so that the static instance field is the only object; callers go through
        /// Instance.
        /// </summary>
        private DeviceInfoBroker()
        {
        }

        public static DeviceInfoBroker Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Must run before GetDeviceInfo or GetPreinstalledApps requests can reach this class,
        /// because routing depends on these registrations. It returns 0 unconditionally.
        /// </summary>
        public int Initialize()
        {
            IPCBroker.Instance.RegisterHandler(IPCRequestType.GetDeviceInfo, GetDeviceInfoHandler);
            IPCBroker.Instance.RegisterHandler(IPCRequestType.GetPreinstalledApps, GetPreinstalledAppsHandler);
            return 0;
        }

        /// <summary>
        /// async void because it is an IPCBroker callback that nothing awaits. For that reason
        /// every exception is caught here; an unobserved one would escape onto the synchronization
        /// context.
        /// </summary>
        private async void GetDeviceInfoHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            // Created before the try so that the catch below can still set an error on a response
            // that is tied to this request.
            IPCResponse ipcResponse = IPCResponse.GenerateResponseForRequest(ipcRequest);
            try
            {
                try
                {
                    // Any failure from here down, such as bad JSON or a null payload, lands in the
                    // inner catch, and the request is answered with ErrorUnknown and no new
                    // Payload.
                    var requestPayload = JsonConverter.FromJson<GetDeviceInfoRequest>(ipcRequest.Payload);
                    GetDeviceInfoResponse response = new GetDeviceInfoResponse();
                    // Test data is used only when both checks return true. Otherwise live
                    // collection runs, which may also reach the service process.
                    if (TestFileChecker.checkTestFileEnable() && TestFileLoader.Instance.IsDeviceInfoTestFileExist())
                    {
                        Logger.Log(Logger.LogSeverity.Info, "GetDeviceInfoAsync TestFile");
                        response.DeviceInfos.AddRange(GetTestDeviceInfo(requestPayload.DeviceInfoNames));
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Info, "GetDeviceInfoAsync Not TestFile");
                        // The only await on the normal path before sending. Local reads run
                        // synchronously inside GetDeviceInfoAsync, while the service request for
                        // permission-gated names runs alongside them.
                        response.DeviceInfos.AddRange(await GetDeviceInfoAsync(requestPayload.DeviceInfoNames));
                    }
                    ipcResponse.Payload = JsonConverter.ToJson(response);
                    ipcResponse.Error = IPCError.NoError;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "method exception");
                    // Payload is left as GenerateResponseForRequest set it, so the caller should
                    // rely on Error rather than on the payload.
                    ipcResponse.Error = IPCError.ErrorUnknown;
                }
                // Runs after both the success and the error branch, so a response is attempted for
                // every request that reaches this handler.
                await IPCBroker.Instance.SendResponseAsync(channel, ipcResponse);
            }
            catch (Exception ex)
            {
                // Catches only failures in sending itself. The response is not retried.
                Logger.Log(ex, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        /// <summary>
        /// Same two-level pattern as GetDeviceInfoHandler. The request payload is never read,
        /// because this request carries no parameters that the code uses.
        /// </summary>
        private async void GetPreinstalledAppsHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");
            IPCResponse ipcResponse = IPCResponse.GenerateResponseForRequest(ipcRequest);
            try
            {
                try
                {
                    GetPreinstalledAppsResponse response = new GetPreinstalledAppsResponse();
                    // The test source is used only when both checks return true. A missing or
                    // unreadable test file falls back to the empty list in
                    // GetTestPreinstalledApps.
                    if (TestFileChecker.checkTestFileEnable() && TestFileLoader.Instance.IsInstalledAppsTestFileExist())
                    {
                        Logger.Log(Logger.LogSeverity.Info, "GetPreinstalledApps TestFile");
                        response.PreinstalledApps.AddRange(GetTestPreinstalledApps());
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Info, "GetPreinstalledApps Not TestFile");
                        response.PreinstalledApps.AddRange(GetPreinstalledApps());
                    }

                    ipcResponse.Payload = JsonConverter.ToJson(response);
                    ipcResponse.Error = IPCError.NoError;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "method exception");
                    ipcResponse.Error = IPCError.ErrorUnknown;
                }
                await IPCBroker.Instance.SendResponseAsync(channel, ipcResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }
            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        /// <summary>
        /// Builds items from the test file, keeping the order of the request. A name that is
        /// repeated in the request produces repeated items. Unknown names and null values are
        /// skipped.
        /// </summary>
        private List<DeviceInfoItem> GetTestDeviceInfo(List<string> deviceInfoNames)
        {
            List<DeviceInfoItem> infoItems = new List<DeviceInfoItem>();
            // A null name list yields an empty list, and the test file is not loaded.
            if (deviceInfoNames != null)
            {
                // Loaded once per request and shared by every name in it.
                TestDeviceInfo di = TestFileLoader.Instance.LoadDeviceInfo();
                foreach (string name in deviceInfoNames)
                {
                    Func<TestDeviceInfo, object> func;
                    if (TestDeviceInfoMap.TryGetValue(name, out func))
                    {
                        Object item = func(di);
                        // Null values are dropped rather than sent. The item type comes from the
                        // runtime value, so a boxed value type is reported as its own type.
                        if (item != null)
                        {
                            DeviceInfoItem infoItem = new DeviceInfoItem(name, item, item.GetType());
                            infoItems.Add(infoItem);
                        }
                    }
                }
            }
            return infoItems;
        }

        /// <summary>
        /// Returns locally read items in request order, followed by the items from the service. A
        /// null name list returns an empty list with no work done. A name that is repeated in the
        /// request produces repeated items.
        /// </summary>
        private async Task<List<DeviceInfoItem>> GetDeviceInfoAsync(List<string> deviceInfoNames)
        {
            List<DeviceInfoItem> infoItems = new List<DeviceInfoItem>();
            if (deviceInfoNames != null)
            {
                List<string> systemPermissionInfoNames = new List<string>();
                List<string> backgroundInfoNames = new List<string>();

                // Splits the names by whether the service process must answer them. For example,
                // with the request [A, B, C] where only B is in SystemPermissionInfos, B goes to
                // the service and A and C are read here.
                foreach (var name in deviceInfoNames)
                {
                    if (DeviceInfoName.SystemPermissionInfos.Contains(name))
                    {
                        systemPermissionInfoNames.Add(name);
                    }
                    else
                    {
                        backgroundInfoNames.Add(name);
                    }
                }

                Task<(bool success, List<DeviceInfoItem> deviceInfo)> sysTask = null;

                // The service call starts before the local loop, so both proceed together. No pipe
                // request is made when every name is local.
                if (systemPermissionInfoNames.Count > 0)
                {
                    sysTask = DeviceInfoBroker.GetDeviceInfoFromServiceAsync(systemPermissionInfoNames);
                }
                foreach (var name in backgroundInfoNames)
                {
                    Func<Object> func;
                    if (deviceInfoMap.TryGetValue(name, out func))
                    {
                        // Each name is wrapped separately so that one failing getter drops only
                        // its own item and does not fail the whole request.
                        try
                        {
                            Logger.Log(Logger.LogSeverity.Info, "get device info:" + name + " begin");
                            Object item = func();
                            // The null-conditional call keeps this log line from throwing when a
                            // getter returns null.
                            Logger.Log(Logger.LogSeverity.Info, "get device info:" + name + " end, value:" + item?.ToString());
                            if (item != null)
                            {
                                DeviceInfoItem infoItem = new DeviceInfoItem(name, item, item.GetType());
                                infoItems.Add(infoItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex, "get device info:" + name + " fail");
                        }
                    }
                }

                if (systemPermissionInfoNames.Count > 0)
                {
                    // Awaited only when the task was started, because sysTask is null otherwise.
                    // If the service reports failure, those names are silently left out, and the
                    // request still succeeds with the local items only.
                    var result = await sysTask;
                    if (result.success)
                    {
                        infoItems.AddRange(result.deviceInfo);
                    }
                }
            }
            return infoItems;
        }

        /// <summary>
        /// Sends the permission-gated names to the service process and returns its items together
        /// with a flag. Every exception is logged and turned into (false, empty list), or into
        /// whatever state had been reached when it was thrown.
        /// </summary>
        private async static Task<(bool success, List<DeviceInfoItem> deviceInfo)> GetDeviceInfoFromServiceAsync(List<string> deviceInfoNames)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");
            bool success = false;
            List<DeviceInfoItem> infoItems = new List<DeviceInfoItem>();
            try
            {
                GetDeviceInfoRequest requestPayload = new GetDeviceInfoRequest();
                requestPayload.DeviceInfoNames = deviceInfoNames;

                // The request is wrapped in layers: request payload JSON inside IPCRequest JSON,
                // Base64-encoded into an IPCMessage, which is serialized as JSON, turned into
                // UTF-8 bytes and framed as a PipePacket. The response is decoded by undoing these
                // layers in reverse order.
                IPCRequest ipcRequest = new IPCRequest(IPCRequestType.GetDeviceInfo, JsonConverter.ToJson(requestPayload));
                IPCMessage ipcMessage = new IPCMessage(IPCMessageType.Request, Base64Converter.ToBase64(JsonConverter.ToJson(ipcRequest)));
                PipePacket requestPacket = PipePacket.GenerateRequestPacket(Encoding.UTF8.GetBytes(JsonConverter.ToJson(ipcMessage)));

                // A new pipe client is made for each call and connected to the service's IPC app
                // ID. Nothing is shared between calls.
                PipeClient pipeClient = new PipeClient();
                pipeClient.Initialize(IPCAppIDs.IPCAppID_Service);
                PipePacket responsePacket = await pipeClient.SendRequestAsync(requestPacket);
                // A null packet or any status other than Success leaves success false and returns
                // the empty list.
                if (responsePacket != null && responsePacket.Header.Status == ResponseStatus.Success)
                {
                    success = true;
                    // Unwraps the reply in the reverse order of the request: UTF-8 body, then
                    // IPCMessage JSON, Base64 payload, IPCResponse JSON, and finally
                    // GetDeviceInfoResponse JSON.
                    GetDeviceInfoResponse response = JsonConverter.FromJson<GetDeviceInfoResponse>(JsonConverter.FromJson<IPCResponse>((Base64Converter.FromBase64(JsonConverter.FromJson<IPCMessage>(Encoding.UTF8.GetString(responsePacket.Body)).Payload))).Payload);
                    infoItems = response.DeviceInfos;
                }
                // Clean-up runs after a response packet has been received, whether or not its
                // status was Success.
                pipeClient.Finialize();
                pipeClient = null;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }
            Logger.Log(Logger.LogSeverity.Info, "method end");
            return (success, infoItems);
        }

        /// <summary>
        /// Returns the list from the test file, or a new empty list when the loader returns null.
        /// </summary>
        private List<string> GetTestPreinstalledApps()
        {
            InstalledApps installedApps = TestFileLoader.Instance.LoadPreinstalledApps();
            if (installedApps != null)
            {
                return installedApps.PreinstalledApps;
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Live path. The result is passed straight to AddRange in the handler, and any exception
        /// is reported there as ErrorUnknown.
        /// </summary>
        private List<string> GetPreinstalledApps()
        {
            return DeviceInfoManager.Instance.GetPreinstalledApps();
        }

        /// <summary>
        /// Asks the service process to start monitoring, using the same message layering as
        /// GetDeviceInfoFromServiceAsync. The result is true only when a response packet arrives
        /// with Success status. Any exception yields false.
        /// </summary>
        public async Task<bool> StartDeviceInfoMonitor()
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            bool successfully = false;
            try
            {
                // The StartMonitor request carries an empty payload string. Only the request type
                // matters to the receiver as far as this code is concerned.
                IPCRequest ipcRequest = new IPCRequest(IPCRequestType.StartMonitor, "");
                IPCMessage ipcMessage = new IPCMessage(IPCMessageType.Request, Base64Converter.ToBase64(JsonConverter.ToJson(ipcRequest)));
                PipePacket requestPacket = PipePacket.GenerateRequestPacket(Encoding.UTF8.GetBytes(JsonConverter.ToJson(ipcMessage)));

                PipeClient pipeClient = new PipeClient();
                pipeClient.Initialize(IPCAppIDs.IPCAppID_Service);
                PipePacket responsePacket = await pipeClient.SendRequestAsync(requestPacket);
                // The response body is never decoded. Only the packet header status decides the
                // result.
                if (responsePacket != null && responsePacket.Header.Status == ResponseStatus.Success)
                {
                    successfully = true;
                }
                pipeClient.Finialize();
                pipeClient = null;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }
            Logger.Log(Logger.LogSeverity.Info, "method end");
            return successfully;
        }
    }
}
