/*
 * Answers the service's device queries by forwarding each one to a helper class and reshaping the
 * result: values cast to int or turned into text with ToString, lists cut to their first item,
 * disk objects serialised to JSON. Readings owned by a background monitor are gated on that
 * monitor's IsDataReady flag. The SMART-based HDD checks fetch fresh SMART data on every call and
 * let DiskMonitor derive the flags. The class keeps no state of its own, and all callers share
 * Instance.
 */
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using BelroVan.Util;
using SoldaZa.System;
using VersaAIPlusService.Device.Monitor;

namespace VersaAIPlusService.Device
{
    /// <summary>
    /// The device readings that need system rights, each of the type its DeviceInfo property has;
    /// null where there is nothing to report, so the item is left out.
    /// </summary>
    public class DeviceInfoManager
    {
        /// <summary>
        /// Below this brightness (percent) the screen counts as too dark.
        /// </summary>
        private const int BrightnessLowerThreshold = 20;

        /// <summary>
        /// Built once when the type is initialised; because the constructor is private, this is the
        /// only object.
        /// </summary>
        public static DeviceInfoManager Instance { get; } = new DeviceInfoManager();

        private DeviceInfoManager()
        {
        }

        /// <summary>
        /// The first BLE mouse's battery level; -1 when there is none.
        /// </summary>
        public async Task<int> GetBLEMouseBatteryLevelInfoAsync()
        {
            var mice = await Mouse.GetBLEMouseBatteryLevelInfoAsync();
            // Only the first mouse in the returned list is read; any further mice are ignored.
            return mice.Count > 0 ? mice[0].BatteryLevel : -1;
        }

        public async Task<bool> HasLowBatteryMouseAsync()
        {
            return await Mouse.HasLowBatteryMouseAsync();
        }

        public async Task<int> GetWlanRadioStateAsync()
        {
            return (int)await Network.GetWlanRadioState();
        }

        /// <summary>
        /// The polling monitor's count once it has one, else the online search's cached count
        /// (or an offline search).
        /// </summary>
        public Task<int> GetWindowsUpdateModuleCountAsync()
        {
            // Task.Run makes the choice when the task runs, not at call time. With the monitor
            // ready, its stored WindowsNotInstalledUpdates is returned; otherwise
            // GetUpdateModuleCount2 runs on a pool thread rather than on the caller's.
            return Task.Run(() => WindowsUpdateMonitor.Instance.IsDataReady ? WindowsUpdateMonitor.Instance.WindowsNotInstalledUpdates : WindowsUpdate.GetUpdateModuleCount2());
        }

        public Task<double?> GetCpuUsageAsync()
        {
            // Completes synchronously on the caller's thread. The result is null until
            // PerformanceDataMonitor has data, the same gate the three methods below use.
            return Task.FromResult(PerformanceDataMonitor.Instance.IsDataReady ? Performance.GetCpuUsage() : (double?)null);
        }

        public Task<bool?> IsCpuUsageTooHighAsync()
        {
            return Task.FromResult(PerformanceDataMonitor.Instance.IsDataReady ? Performance.IsCpuUsageTooHigh() : (bool?)null);
        }

        public Task<double?> GetMemoryUsageAsync()
        {
            return Task.FromResult(PerformanceDataMonitor.Instance.IsDataReady ? Performance.GetMemoryUsage() : (double?)null);
        }

        public Task<bool?> IsMemoryUsageTooHighAsync()
        {
            return Task.FromResult(PerformanceDataMonitor.Instance.IsDataReady ? Performance.IsMemoryUsageTooHigh() : (bool?)null);
        }

        public string GetBatteryErrorState()
        {
            return BiosExtIF.GetBatteryErrorState().ToString();
        }

        public bool HasKeyboardDevice()
        {
            return Keyboard.HasKeyboardDevice();
        }

        public bool IsConnectToInternet()
        {
            return Network.IsConnectToInternet();
        }

        /// <summary>
        /// The connected WLAN interface's signal quality.
        /// </summary>
        public uint? GetWlanSignalQuality()
        {
            var qualities = Network.GetWlanSignalQuality();
            // Only the first value in the list counts; an empty list gives null.
            return qualities.Count > 0 ? qualities[0] : null;
        }

        public bool IsPoorWlanSignal()
        {
            return Network.IsPoorWlanSignal();
        }

        public string GetAirplaneModeState()
        {
            return Network.GetAirplaneModeState().ToString();
        }

        public string GetLastShutdownType()
        {
            return BiosExtIF.GetLastShutdownType().ToString();
        }

        public int GetFastStartupState()
        {
            return (int)SystemSettings.GetFastStartupState();
        }

        /// <summary>
        /// The display's brightness in percent, from WMI's WmiMonitorBrightness.
        /// </summary>
        public int? GetBrightness()
        {
            using (var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT CurrentBrightness FROM WmiMonitorBrightness"))
            {
                // Only the first WmiMonitorBrightness instance counts; none at all gives null.
                var monitor = searcher.Get().Cast<ManagementBaseObject>().FirstOrDefault();
                // Convert.ToInt32 takes whatever numeric type WMI boxes the value as.
                return monitor == null ? null : System.Convert.ToInt32(monitor["CurrentBrightness"]);
            }
        }

        public bool? IsBrightnessTooLow()
        {
            var brightness = GetBrightness();
            // The test is strictly below: 15 gives true, 20 gives false, and no reading gives null
            // rather than false.
            return brightness.HasValue ? brightness.Value < BrightnessLowerThreshold : null;
        }

        public bool HasCATERR()
        {
            return BiosExtIF.HasCATERR();
        }

        public string GetSystemDiskInfo()
        {
            // The disk objects here and in the two other info methods below are returned as JSON
            // text.
            return JsonConverter.ToJson(Storage.GetSystemDiskInfo());
        }

        public bool IsSystemDiskSpaceNotEnough()
        {
            return Storage.IsSystemDiskSpaceNotEnough();
        }

        public string GetDiskSmartInfo()
        {
            return JsonConverter.ToJson(Storage.GetDiskSmartInfo());
        }

        public bool IsHDDBadSectorWarning()
        {
            // Each of the three DiskMonitor checks reads SMART data anew and returns one flag of
            // the same result object, so the three can be asked separately.
            return DiskMonitor.Instance.GetDiskError(Storage.GetDiskSmartInfo()).HDDReallocatedSectorError;
        }

        public bool IsHDDBadSectorIncreasing()
        {
            return DiskMonitor.Instance.GetDiskError(Storage.GetDiskSmartInfo()).HDDReallocatedSectorAddError;
        }

        public bool IsHDDPowerOnHoursTooLong()
        {
            return Storage.IsHDDPowerOnHoursTooLong();
        }

        public bool IsHDDReadErrorIncreasing()
        {
            return DiskMonitor.Instance.GetDiskError(Storage.GetDiskSmartInfo()).HDDCalibrationRetryAddError;
        }

        public bool IsHDDWriteCountTooHigh()
        {
            return Storage.IsHDDWriteCountTooHigh();
        }

        public string GetRemovableDiskInfo()
        {
            return JsonConverter.ToJson(Storage.GetAllRemovableDisks());
        }

        public string GetOSVersionInfo()
        {
            return PCConfiuration.GetOsVersion();
        }

        public bool IsCDRomSupported()
        {
            return OpticalDrive.HasCDRomDrive();
        }

        /// <summary>
        /// A drive with a medium loaded.
        /// </summary>
        public bool IsCDRomReady()
        {
            // Stops at the first drive with MediaLoaded; no drives at all gives false.
            return OpticalDrive.GetAllOpticalDrivesInfo().Any(drive => drive.MediaLoaded);
        }
    }
}
