/*
 * Answers device queries for the background app, one reading per method, mostly by delegating to
 * the SoldaZa helpers and turning their enums into ints or strings; the rest read the current
 * user's registry, WMI or the keyboard lock state directly. The class keeps no state beyond its
 * single instance, so each call reads the system again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using BelroVan.Util;
using Microsoft.Win32;
using SoldaZa.System;
using SoldaZa.User;
using VersaAIPlusBackground.Utils;

namespace VersaAIPlusBackground.Device
{
    /// <summary>
    /// The device readings the background app takes itself (as the signed-in user), each of the
    /// type its DeviceInfo property has; null where there is nothing to report.
    /// </summary>
    public class DeviceInfoManager
    {
        public static DeviceInfoManager Instance { get; } = new DeviceInfoManager();

        private DeviceInfoManager()
        {
        }

        public string GetModel1()
        {
            return PCConfiuration.GetSystemModel();
        }

        /// <summary>
        /// The model's short variant, the system SKU that WMI's Win32_ComputerSystem reports.
        /// </summary>
        public string GetModel11()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT SystemSKUNumber FROM Win32_ComputerSystem"))
            {
                // Null when WMI yields no row or the value is not a string.
                return searcher.Get().Cast<ManagementBaseObject>().Select(system => system["SystemSKUNumber"] as string).FirstOrDefault();
            }
        }

        public string GetDeviceType()
        {
            // Enum ToString gives the member name, or the number for an undefined value.
            return PCConfiuration.GetMachineType().ToString();
        }

        public int GetACAdapterState()
        {
            return (int)PowerBattery.GetACAdapterState();
        }

        public BelroVan.Common.BatteryChargeThreshold GetBatteryChargeThresholdInfo()
        {
            var threshold = PowerBattery.GetBatteryChargeThresholdInfo();
            // Copies Low and High into the BelroVan type this method returns.
            return new BelroVan.Common.BatteryChargeThreshold { Low = threshold.Low, High = threshold.High };
        }

        public string GetBatteryHealth()
        {
            return PowerBattery.GetBatteryHealth().ToString();
        }

        public bool IsACAdapterNoCharging()
        {
            return PowerBattery.IsACAdapterNoCharging();
        }

        public bool IsPeakShiftActived()
        {
            return PowerBattery.IsPeakShiftActived();
        }

        public bool IsBatteryDegraded()
        {
            return PowerBattery.IsBatteryDegraded();
        }

        /// <summary>
        /// 1 when Filter Keys is on (the "Keyboard Response" accessibility flags), else 0.
        /// </summary>
        public int GetFilterkeyState()
        {
            // A missing key or value, or one that is not a string, reads as null and fails to
            // parse, giving 0; otherwise the low bit is the on flag, so "127" gives 1 and "126"
            // gives 0.
            var flags = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Accessibility\Keyboard Response", "Flags", null) as string;
            return int.TryParse(flags, out int value) ? value & 1 : 0;
        }

        public string GetNumLockState()
        {
            return IsKeyToggled(NativeMethods.VK_NUMLOCK) ? "ON" : "OFF";
        }

        public string GetCapsLockState()
        {
            return IsKeyToggled(NativeMethods.VK_CAPITAL) ? "ON" : "OFF";
        }

        public bool IsScrollLockOn()
        {
            return IsKeyToggled(NativeMethods.VK_SCROLL);
        }

        private static bool IsKeyToggled(int virtualKey)
        {
            // GetKeyState's low bit is a lock key's toggle state as seen from this thread's input
            // state; the pressed bit is masked off.
            return (NativeMethods.GetKeyState(virtualKey) & 1) == 1;
        }

        public bool IsEnglishKeyboardLayout()
        {
            return Keyboard.IsENLayout();
        }

        public bool HasKeyboardDevice()
        {
            return Keyboard.HasKeyboardDevice();
        }

        /// <summary>
        /// 1 left, 2 right (buttons swapped in the mouse settings), 0 when the setting cannot be
        /// read.
        /// </summary>
        public int GetPrimaryMouseButtonState()
        {
            // The setting is a string: "1" means swapped and gives 2, any other present value,
            // such as "0", gives 1.
            var swapped = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Mouse", "SwapMouseButtons", null) as string;
            if (swapped == null)
            {
                return 0;
            }
            return swapped == "1" ? 2 : 1;
        }

        public int GetVisualEffectsState()
        {
            return (int)VisualEffects.GetVisualEffectsState();
        }

        public int GetDRANOVIOWizUpdateModuleCount()
        {
            return AppUpdate.GetUpdateModuleCount();
        }

        /// <summary>
        /// Whether Windows' color filters are on.
        /// </summary>
        public bool IsColorFilterEnabled()
        {
            // A missing key gives null and a missing value the default 0, both of which fail the
            // pattern or the equality, so only an Active DWORD of 1 counts.
            return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\ColorFiltering", "Active", 0) is int active && active == 1;
        }

        public string GetMonitorInfo()
        {
            // The HDMI device list goes out as JSON text.
            return JsonConverter.ToJson(HdmiDevice.GetHDMIDevices());
        }

        public int GetVolumeLevel()
        {
            return Sound.GetVolumeLevel();
        }

        public bool IsVolumeTooHigh()
        {
            return Sound.IsVolumeTooHigh();
        }

        public bool IsVolumeTooLow()
        {
            return Sound.IsVolumeTooLow();
        }

        /// <summary>
        /// The sound states here go out as enum member names.
        /// </summary>
        public string GetMuteState()
        {
            return Sound.GetMuteState().ToString();
        }

        public string GetSoundDeviceState()
        {
            return Sound.GetSoundDeviceState().ToString();
        }

        public string GetEarphoneState()
        {
            return Sound.GetEarphoneState().ToString();
        }

        public string GetMicMuteState()
        {
            // Lower-case "true" and "false", unlike bool.ToString's "True" and "False".
            return Sound.IsMicMute() ? "true" : "false";
        }

        public int GetMicDeviceCount()
        {
            return Sound.GetMicrophoneQuantity();
        }

        public bool IsMicDisabled()
        {
            return Sound.IsMicDisabled();
        }

        public string GetTouchpadState()
        {
            return TouchPad.GetTouchpadState().ToString();
        }

        public bool GetTouchpadGesturesState()
        {
            return TouchPad.GetTouchpadGesturesState();
        }

        public bool IsTouchpadExist()
        {
            return TouchPad.IsTouchpadExist();
        }

        /// <summary>
        /// The names of the applications installed on the machine.
        /// </summary>
        public string[] GetAppNameList()
        {
            // Only each entry's Name is kept; names are not deduplicated.
            return Software.GetMachineInstalledSoftware().Select(software => software.Name).ToArray();
        }

        /// <summary>
        /// The preinstalled apps that AppNaviDBReader exports; empty when there is no list.
        /// </summary>
        public List<string> GetPreinstalledApps()
        {
            // A null loader result and a null list both become an empty list, so callers never
            // receive null.
            return PreinstalledAppsHelper.Instance.LoadPreinstalledApps()?.PreinstalledApps ?? new List<string>();
        }
    }
}
