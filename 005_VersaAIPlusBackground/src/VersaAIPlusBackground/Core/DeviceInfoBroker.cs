using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BelroVan;
using BelroVan.Common;
using BelroVan.IPC;
using BelroVan.IPC.NamedPipe;
using BelroVan.IPC.Protocol.DeviceInfo;
using BelroVan.Util;
using VersaAIPlusBackground.Device;
using VersaAIPlusBackground.Test;
using VersaAIPlusBackground.Utils;
using VersaAIPlusLog;

namespace VersaAIPlusBackground.Core
{
    public class DeviceInfoBroker
    {
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor makes this the only
        /// instance.
        /// </summary>
        private static DeviceInfoBroker instance = new DeviceInfoBroker();

        /// <summary>
        /// Maps each name to a field of the loaded test data. The map is static because it holds
        /// only accessors, and the data object is passed in for each request.
        /// </summary>
        private static Dictionary<string, Func<TestDeviceInfo, Object>> TestDeviceInfoMap = new Dictionary<string, Func<TestDeviceInfo, Object>>() {
            { DeviceInfoName.DeviceInfo_Model1, (TestDeviceInfo di) => di.Model1 },
            { DeviceInfoName.DeviceInfo_Model11, (TestDeviceInfo di) => di.Model11 },
            { DeviceInfoName.DeviceInfo_DeviceType, (TestDeviceInfo di) => di.DeviceType },
            { DeviceInfoName.DeviceInfo_BatteryErrorState, (TestDeviceInfo di) => di.BatteryErrorState },
            { DeviceInfoName.DeviceInfo_ACAdapterState, (TestDeviceInfo di) => di.ACAdapterState },
            { DeviceInfoName.DeviceInfo_BatteryChargeThresholdInfo, (TestDeviceInfo di) => di.BatteryChargeThresholdInfo },
            { DeviceInfoName.DeviceInfo_BatteryHealth, (TestDeviceInfo di) => di.BatteryHealth },
            { DeviceInfoName.DeviceInfo_IsACAdapterNoCharging, (TestDeviceInfo di) => di.IsACAdapterNoCharging },
            { DeviceInfoName.DeviceInfo_IsPeakShiftActived, (TestDeviceInfo di) => di.IsPeakShiftActived },
            { DeviceInfoName.DeviceInfo_IsBatteryDegraded, (TestDeviceInfo di) => di.IsBatteryDegraded },
            { DeviceInfoName.DeviceInfo_FilterkeyState, (TestDeviceInfo di) => di.FilterkeyState },
            { DeviceInfoName.DeviceInfo_NumLockState, (TestDeviceInfo di) => di.NumLockState },
            { DeviceInfoName.DeviceInfo_CapsLockState, (TestDeviceInfo di) => di.CapsLockState },
            { DeviceInfoName.DeviceInfo_IsEnglishKeyboardLayout, (TestDeviceInfo di) => di.IsEnglishKeyboardLayout },
            { DeviceInfoName.DeviceInfo_HasKeyboardDevice, (TestDeviceInfo di) => di.HasKeyboardDevice },
            { DeviceInfoName.DeviceInfo_PrimaryMouseButtonState, (TestDeviceInfo di) => di.PrimaryMouseButtonState },
            { DeviceInfoName.DeviceInfo_BLEMouseBatteryLevelInfo, (TestDeviceInfo di) => di.BLEMouseBatteryLevelInfo },
            { DeviceInfoName.DeviceInfo_HasLowBatteryMouse, (TestDeviceInfo di) => di.HasLowBatteryMouse },
            { DeviceInfoName.DeviceInfo_IsConnectToInternet, (TestDeviceInfo di) => di.IsConnectToInternet },
            { DeviceInfoName.DeviceInfo_WlanSignalQuality, (TestDeviceInfo di) => di.WlanSignalQuality },
            { DeviceInfoName.DeviceInfo_IsPoorWlanSignal, (TestDeviceInfo di) => di.IsPoorWlanSignal },
            { DeviceInfoName.DeviceInfo_AirplaneModeState, (TestDeviceInfo di) => di.AirplaneModeState },
            { DeviceInfoName.DeviceInfo_WlanRadioState, (TestDeviceInfo di) => di.WlanRadioState },
            { DeviceInfoName.DeviceInfo_DRANOVIOWizUpdateModuleCount, (TestDeviceInfo di) => di.DRANOVIOWizUpdateModuleCount },
            { DeviceInfoName.DeviceInfo_WindowsUpdateModuleCount, (TestDeviceInfo di) => di.WindowsUpdateModuleCount },
            { DeviceInfoName.DeviceInfo_LastShutdownType, (TestDeviceInfo di) => di.LastShutdownType },
            { DeviceInfoName.DeviceInfo_FastStartupState, (TestDeviceInfo di) => di.FastStartupState },
            { DeviceInfoName.DeviceInfo_CpuUsage, (TestDeviceInfo di) => di.CpuUsage },
            { DeviceInfoName.DeviceInfo_IsCpuUsageTooHigh, (TestDeviceInfo di) => di.IsCpuUsageTooHigh },
            { DeviceInfoName.DeviceInfo_MemoryUsage, (TestDeviceInfo di) => di.MemoryUsage },
            { DeviceInfoName.DeviceInfo_IsMemoryUsageTooHigh, (TestDeviceInfo di) => di.IsMemoryUsageTooHigh },
            { DeviceInfoName.DeviceInfo_VisualEffectsState, (TestDeviceInfo di) => di.VisualEffectsState },
            { DeviceInfoName.DeviceInfo_IsColorFilterEnabled, (TestDeviceInfo di) => di.IsColorFilterEnabled },
            { DeviceInfoName.DeviceInfo_Brightness, (TestDeviceInfo di) => di.Brightness },
            { DeviceInfoName.DeviceInfo_IsBrightnessTooLow, (TestDeviceInfo di) => di.IsBrightnessTooLow },
            { DeviceInfoName.DeviceInfo_VolumeLevel, (TestDeviceInfo di) => di.VolumeLevel },
            { DeviceInfoName.DeviceInfo_IsVolumeTooHigh, (TestDeviceInfo di) => di.IsVolumeTooHigh },
            { DeviceInfoName.DeviceInfo_IsVolumeTooLow, (TestDeviceInfo di) => di.IsVolumeTooLow },
            { DeviceInfoName.DeviceInfo_MuteState, (TestDeviceInfo di) => di.MuteState },
            { DeviceInfoName.DeviceInfo_SoundDeviceState, (TestDeviceInfo di) => di.SoundDeviceState },
            { DeviceInfoName.DeviceInfo_EarphoneState, (TestDeviceInfo di) => di.EarphoneState },
            { DeviceInfoName.DeviceInfo_MicMuteState, (TestDeviceInfo di) => di.MicMuteState },
            { DeviceInfoName.DeviceInfo_MicDeviceCount, (TestDeviceInfo di) => di.MicDeviceCount },
            { DeviceInfoName.DeviceInfo_IsMicDisabled, (TestDeviceInfo di) => di.IsMicDisabled },
            { DeviceInfoName.DeviceInfo_HasCATERR, (TestDeviceInfo di) => di.HasCATERR },
            { DeviceInfoName.DeviceInfo_SystemDiskInfo, (TestDeviceInfo di) => di.SystemDiskInfo },
            { DeviceInfoName.DeviceInfo_IsSystemDiskSpaceNotEnough, (TestDeviceInfo di) => di.IsSystemDiskSpaceNotEnough },
            { DeviceInfoName.DeviceInfo_DiskSmartInfo, (TestDeviceInfo di) => di.DiskSmartInfo },
            { DeviceInfoName.DeviceInfo_IsHDDBadSectorWarning, (TestDeviceInfo di) => di.IsHDDBadSectorWarning },
            { DeviceInfoName.DeviceInfo_IsHDDBadSectorIncreasing, (TestDeviceInfo di) => di.IsHDDBadSectorIncreasing },
            { DeviceInfoName.DeviceInfo_IsHDDPowerOnHoursTooLong, (TestDeviceInfo di) => di.IsHDDPowerOnHoursTooLong },
            { DeviceInfoName.DeviceInfo_IsHDDReadErrorIncreasing, (TestDeviceInfo di) => di.IsHDDReadErrorIncreasing },
            { DeviceInfoName.DeviceInfo_IsHDDWriteCountTooHigh, (TestDeviceInfo di) => di.IsHDDWriteCountTooHigh },
            { DeviceInfoName.DeviceInfo_TouchpadState, (TestDeviceInfo di) => di.TouchpadState },
            { DeviceInfoName.DeviceInfo_TouchpadGesturesState, (TestDeviceInfo di) => di.TouchpadGesturesState },
            { DeviceInfoName.DeviceInfo_IsTouchpadExist, (TestDeviceInfo di) => di.IsTouchpadExist },
            { DeviceInfoName.DeviceInfo_OSVersion, (TestDeviceInfo di) => di.OSVersion },
            { DeviceInfoName.DeviceInfo_IsCDRomSupported, (TestDeviceInfo di) => di.IsCDRomSupported },
            { DeviceInfoName.DeviceInfo_IsCDRomReady, (TestDeviceInfo di) => di.IsCDRomReady },
            { DeviceInfoName.DeviceInfo_AppNameList, (TestDeviceInfo di) => di.AppNameList },
            { DeviceInfoName.DeviceInfo_IsScrollLockOn, (TestDeviceInfo di) => di.IsScrollLockOn },
            { DeviceInfoName.DeviceInfo_RemovableDiskInfo, (TestDeviceInfo di) => di.RemovableDiskInfo },
            { DeviceInfoName.DeviceInfo_MonitorInfo, (TestDeviceInfo di) => di.MonitorInfo },
        };

        /// <summary>
        /// Each entry is a deferred call, so a value is read only when its name is requested, and
        /// it is read again on every request.
        /// </summary>
        private Dictionary<string, Func<Object>> deviceInfoMap = new Dictionary<string, Func<object>>
            {
                { DeviceInfoName.DeviceInfo_Model1, () => DeviceInfoManager.Instance.GetModel1() },
                { DeviceInfoName.DeviceInfo_Model11, () => DeviceInfoManager.Instance.GetModel11() },
                { DeviceInfoName.DeviceInfo_DeviceType, () => DeviceInfoManager.Instance.GetDeviceType() },
                { DeviceInfoName.DeviceInfo_ACAdapterState, () => DeviceInfoManager.Instance.GetACAdapterState() },
                { DeviceInfoName.DeviceInfo_BatteryChargeThresholdInfo, () => DeviceInfoManager.Instance.GetBatteryChargeThresholdInfo() },
                { DeviceInfoName.DeviceInfo_BatteryHealth, () => DeviceInfoManager.Instance.GetBatteryHealth() },
                { DeviceInfoName.DeviceInfo_IsACAdapterNoCharging, () => DeviceInfoManager.Instance.IsACAdapterNoCharging() },
                { DeviceInfoName.DeviceInfo_IsPeakShiftActived, () => DeviceInfoManager.Instance.IsPeakShiftActived() },
                { DeviceInfoName.DeviceInfo_IsBatteryDegraded, () => DeviceInfoManager.Instance.IsBatteryDegraded() },
                { DeviceInfoName.DeviceInfo_FilterkeyState, () => DeviceInfoManager.Instance.GetFilterkeyState() },
                { DeviceInfoName.DeviceInfo_NumLockState, () => DeviceInfoManager.Instance.GetNumLockState() },
                { DeviceInfoName.DeviceInfo_CapsLockState, () => DeviceInfoManager.Instance.GetCapsLockState() },
                { DeviceInfoName.DeviceInfo_IsEnglishKeyboardLayout, () => DeviceInfoManager.Instance.IsEnglishKeyboardLayout() },
                { DeviceInfoName.DeviceInfo_HasKeyboardDevice, () => DeviceInfoManager.Instance.HasKeyboardDevice() },
                { DeviceInfoName.DeviceInfo_IsScrollLockOn, () => DeviceInfoManager.Instance.IsScrollLockOn() },
                { DeviceInfoName.DeviceInfo_PrimaryMouseButtonState, () => DeviceInfoManager.Instance.GetPrimaryMouseButtonState() },
                { DeviceInfoName.DeviceInfo_VisualEffectsState, () => DeviceInfoManager.Instance.GetVisualEffectsState() },
                { DeviceInfoName.DeviceInfo_DRANOVIOWizUpdateModuleCount, () => DeviceInfoManager.Instance.GetDRANOVIOWizUpdateModuleCount() },
                { DeviceInfoName.DeviceInfo_IsColorFilterEnabled, () => DeviceInfoManager.Instance.IsColorFilterEnabled() },
                { DeviceInfoName.DeviceInfo_MonitorInfo, () => DeviceInfoManager.Instance.GetMonitorInfo() },
                { DeviceInfoName.DeviceInfo_VolumeLevel, () => DeviceInfoManager.Instance.GetVolumeLevel() },
                { DeviceInfoName.DeviceInfo_IsVolumeTooHigh, () => DeviceInfoManager.Instance.IsVolumeTooHigh() },
                { DeviceInfoName.DeviceInfo_IsVolumeTooLow, () => DeviceInfoManager.Instance.IsVolumeTooLow() },
                { DeviceInfoName.DeviceInfo_MuteState, () => DeviceInfoManager.Instance.GetMuteState() },
                { DeviceInfoName.DeviceInfo_SoundDeviceState, () => DeviceInfoManager.Instance.GetSoundDeviceState() },
                { DeviceInfoName.DeviceInfo_EarphoneState, () => DeviceInfoManager.Instance.GetEarphoneState() },
                { DeviceInfoName.DeviceInfo_MicMuteState, () => DeviceInfoManager.Instance.GetMicMuteState() },
                { DeviceInfoName.DeviceInfo_MicDeviceCount, () => DeviceInfoManager.Instance.GetMicDeviceCount() },
                { DeviceInfoName.DeviceInfo_IsMicDisabled, () => DeviceInfoManager.Instance.IsMicDisabled() },
                { DeviceInfoName.DeviceInfo_TouchpadState, () => DeviceInfoManager.Instance.GetTouchpadState() },
                { DeviceInfoName.DeviceInfo_TouchpadGesturesState, () => DeviceInfoManager.Instance.GetTouchpadGesturesState() },
                { DeviceInfoName.DeviceInfo_IsTouchpadExist, () => DeviceInfoManager.Instance.IsTouchpadExist() },
                { DeviceInfoName.DeviceInfo_AppNameList, () => DeviceInfoManager.Instance.GetAppNameList() },
            };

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
        /// Handlers are registered with the IPC broker here, so requests of these types are not
        /// dispatched to this class until this runs. The method always returns 0.
        /// </summary>
        public int Initialize()
        {
            IPCBroker.Instance.RegisterHandler(IPCRequestType.GetDeviceInfo, GetDeviceInfoHandler);
            IPCBroker.Instance.RegisterHandler(IPCRequestType.GetPreinstalledApps, GetPreinstalledAppsHandler);
            return 0;
        }

        private async void GetDeviceInfoHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            // The response is built from the request before anything can fail, so even an error
            // reply carries the request's identity.
            IPCResponse ipcResponse = IPCResponse.GenerateResponseForRequest(ipcRequest);
            // The outer try covers the send itself. This method is async void, so an exception
            // escaping it would go to the synchronization context instead of to any caller.
            try
            {
                try
                {
                    var requestPayload = JsonConverter.FromJson<GetDeviceInfoRequest>(ipcRequest.Payload);
                    GetDeviceInfoResponse response = new GetDeviceInfoResponse();
                    // Canned data is used only when the test switch is on and the device info test
                    // file exists; if either is missing, real values are read.
                    if (TestFileChecker.checkTestFileEnable() && TestFileLoader.Instance.IsDeviceInfoTestFileExist())
                    {
                        Logger.Log(Logger.LogSeverity.Info, "GetDeviceInfoAsync TestFile");
                        response.DeviceInfos.AddRange(GetTestDeviceInfo(requestPayload.DeviceInfoNames));
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Info, "GetDeviceInfoAsync Not TestFile");
                        response.DeviceInfos.AddRange(await GetDeviceInfoAsync(requestPayload.DeviceInfoNames));
                    }
                    ipcResponse.Payload = JsonConverter.ToJson(response);
                    ipcResponse.Error = IPCError.Success;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "method exception");
                    ipcResponse.Error = IPCError.UnknownError;
                }
                await IPCBroker.Instance.SendResponseAsync(channel, ipcResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void GetPreinstalledAppsHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");
            IPCResponse ipcResponse = IPCResponse.GenerateResponseForRequest(ipcRequest);
            // Same two-level handling as GetDeviceInfoHandler: an inner failure becomes an error
            // reply, and the outer catch covers the send.
            try
            {
                try
                {
                    GetPreinstalledAppsResponse response = new GetPreinstalledAppsResponse();
                    // Test data replaces the real list only when the switch is on and the
                    // installed apps test file exists.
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
                    ipcResponse.Error = IPCError.Success;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "method exception");
                    ipcResponse.Error = IPCError.UnknownError;
                }
                await IPCBroker.Instance.SendResponseAsync(channel, ipcResponse);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }
            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private List<DeviceInfoItem> GetTestDeviceInfo(List<string> deviceInfoNames)
        {
            List<DeviceInfoItem> infoItems = new List<DeviceInfoItem>();
            // A null name list gives an empty result instead of an error; the test file is then
            // never read.
            if (deviceInfoNames != null)
            {
                // The test file is loaded once per request and shared by all the requested names.
                TestDeviceInfo di = TestFileLoader.Instance.LoadDeviceInfo();
                foreach (string name in deviceInfoNames)
                {
                    Func<TestDeviceInfo, object> func;
                    if (TestDeviceInfoMap.TryGetValue(name, out func))
                    {
                        Object item = func(di);
                        // A null test value counts as absent, the same rule the live path uses.
                        if (item != null)
                        {
                            // The runtime type of the value is stored with it so the receiver can
                            // turn the payload back into the right type.
                            DeviceInfoItem infoItem = new DeviceInfoItem(name, item, item.GetType());
                            infoItems.Add(infoItem);
                        }
                    }
                }
            }
            return infoItems;
        }

        private async Task<List<DeviceInfoItem>> GetDeviceInfoAsync(List<string> deviceInfoNames)
        {
            List<DeviceInfoItem> infoItems = new List<DeviceInfoItem>();
            if (deviceInfoNames != null)
            {
                List<string> systemPermissionInfoNames = new List<string>();
                List<string> backgroundInfoNames = new List<string>();

                foreach (var name in deviceInfoNames)
                {
                    // Any name listed in SystemPermissionInfos always goes to the service, even if
                    // deviceInfoMap also has an entry for it.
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

                if (systemPermissionInfoNames.Count > 0)
                {
                    // The service request is started before the local lookups run, so the service
                    // works while the local values are read below; it is awaited only after the
                    // local loop.
                    sysTask = DeviceInfoBroker.GetDeviceInfoFromServiceAsync(systemPermissionInfoNames);
                }
                foreach (var name in backgroundInfoNames)
                {
                    Func<Object> func;
                    // Names with no local entry are dropped without a log line. Several names in
                    // TestDeviceInfoMap, such as BatteryErrorState or CpuUsage, have no entry
                    // here, so outside test mode they are answered only if the service handles
                    // them.
                    if (deviceInfoMap.TryGetValue(name, out func))
                    {
                        // Each lookup has its own catch, so one failing value is logged and
                        // skipped while the rest of the request is still answered.
                        try
                        {
                            Logger.Log(Logger.LogSeverity.Info, "get device info:" + name + " begin");
                            Object item = func();
                            Logger.Log(Logger.LogSeverity.Info, "get device info:" + name + " end, value:" + item?.ToString());
                            // A null value is left out rather than sent as null, so the response
                            // can hold fewer items than were asked for.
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

                // The same count test guards the await, because sysTask stays null when no name
                // needed the service.
                if (systemPermissionInfoNames.Count > 0)
                {
                    var result = await sysTask;
                    // If the service call fails, the service-backed names are left out without an
                    // error, and the caller still gets whatever the local lookups produced.
                    if (result.success)
                    {
                        // Service items are appended after the local ones, so the response order
                        // follows the source and not the order of the request.
                        infoItems.AddRange(result.deviceInfo);
                    }
                }
            }
            return infoItems;
        }

        /// <summary>
        /// This method never throws to its caller. Every failure is reported through the returned
        /// success flag.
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

                // The payload is wrapped in layers: request JSON inside an IPCRequest, that JSON
                // Base64-encoded inside an IPCMessage, and that JSON written as UTF-8 bytes into
                // the pipe packet.
                IPCRequest ipcRequest = new IPCRequest(IPCRequestType.GetDeviceInfo, JsonConverter.ToJson(requestPayload));
                IPCMessage ipcMessage = new IPCMessage(IPCMessageType.Request, Base64Converter.ToBase64(JsonConverter.ToJson(ipcRequest)));
                PipePacket requestPacket = PipePacket.GenerateRequestPacket(Encoding.UTF8.GetBytes(JsonConverter.ToJson(ipcMessage)));

                // A new pipe client is created for each call and is not shared with other
                // requests.
                PipeClient pipeClient = new PipeClient();
                pipeClient.Initialize(IPCAppIDs.IPCAppID_Service);
                PipePacket responsePacket = await pipeClient.SendRequestAsync(requestPacket);
                // A null packet or a non-success status leaves success false and the list empty.
                if (responsePacket != null && responsePacket.Header.Status == ResponseStatus.Success)
                {
                    // success is set before decoding, so if decoding throws, the catch logs the
                    // exception and the method returns success with an empty list.
                    success = true;
                    // The reply is unwrapped in the reverse order of the request: UTF-8 text,
                    // IPCMessage, Base64, IPCResponse, then GetDeviceInfoResponse.
                    GetDeviceInfoResponse response = JsonConverter.FromJson<GetDeviceInfoResponse>(JsonConverter.FromJson<IPCResponse>((Base64Converter.FromBase64(JsonConverter.FromJson<IPCMessage>(Encoding.UTF8.GetString(responsePacket.Body)).Payload))).Payload);
                    infoItems = response.DeviceInfos;
                }
                pipeClient.Finalize();
                pipeClient = null;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }
            Logger.Log(Logger.LogSeverity.Info, "method end");
            return (success, infoItems);
        }

        private List<string> GetTestPreinstalledApps()
        {
            InstalledApps installedApps = TestFileLoader.Instance.LoadPreinstalledApps();
            // A test file that fails to load gives an empty list, so the response still succeeds
            // with no apps.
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
        /// Preinstalled apps are always read locally; unlike device info, this path never asks the
        /// service.
        /// </summary>
        private List<string> GetPreinstalledApps()
        {
            return DeviceInfoManager.Instance.GetPreinstalledApps();
        }

        /// <summary>
        /// The service is asked to start monitoring. The result shows only whether the request was
        /// accepted, and no data comes back.
        /// </summary>
        public async Task<bool> StartDeviceInfoMonitor()
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            bool successfully = false;
            try
            {
                // This request carries an empty payload; only the request type tells the service
                // what to do.
                IPCRequest ipcRequest = new IPCRequest(IPCRequestType.StartDeviceInfoMonitor, "");
                IPCMessage ipcMessage = new IPCMessage(IPCMessageType.Request, Base64Converter.ToBase64(JsonConverter.ToJson(ipcRequest)));
                PipePacket requestPacket = PipePacket.GenerateRequestPacket(Encoding.UTF8.GetBytes(JsonConverter.ToJson(ipcMessage)));

                PipeClient pipeClient = new PipeClient();
                pipeClient.Initialize(IPCAppIDs.IPCAppID_Service);
                PipePacket responsePacket = await pipeClient.SendRequestAsync(requestPacket);
                // Returns true only when the service sends a packet with success status; a missing
                // reply or any exception gives false.
                if (responsePacket != null && responsePacket.Header.Status == ResponseStatus.Success)
                {
                    successfully = true;
                }
                pipeClient.Finalize();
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
