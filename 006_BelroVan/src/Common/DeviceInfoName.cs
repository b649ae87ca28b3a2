/*
 * Defines one string key per device info item and groups the keys into static lists. Each key's
 * text is the same as its identifier. The static constructor fills the lists once by calling
 * InitAllInfos and then InitSystemPermissionInfos. AllInfos holds all 63 keys in declaration
 * order. FirstTimeInfos and SecondTimeInfos divide that same set with no overlap, and the three
 * touchpad keys go only to SecondTimeInfos. SystemPermissionInfos is a separate 30-key subset.
 * TestDeviceInfo has a property with the same name as each key.
 */
using System.Collections.Generic;

namespace BelroVan.Common
{
    public class DeviceInfoName
    {
        // for device info request and response
        public const string Model1 = "Model1";
        public const string Model11 = "Model11";
        public const string DeviceType = "DeviceType";
        public const string BatteryErrorState = "BatteryErrorState";
        public const string ACAdapterState = "ACAdapterState";
        public const string BatteryChargeThresholdInfo = "BatteryChargeThresholdInfo";
        public const string BatteryHealth = "BatteryHealth";
        public const string IsACAdapterNoCharging = "IsACAdapterNoCharging";
        public const string IsPeakShiftActived = "IsPeakShiftActived";
        public const string IsBatteryDegraded = "IsBatteryDegraded";
        public const string FilterkeyState = "FilterkeyState";
        public const string NumLockState = "NumLockState";
        public const string CapsLockState = "CapsLockState";
        public const string IsEnglishKeyboardLayout = "IsEnglishKeyboardLayout";
        public const string HasKeyboardDevice = "HasKeyboardDevice";
        public const string PrimaryMouseButtonState = "PrimaryMouseButtonState";
        public const string BLEMouseBatteryLevelInfo = "BLEMouseBatteryLevelInfo";
        public const string HasLowBatteryMouse = "HasLowBatteryMouse";
        public const string IsConnectToInternet = "IsConnectToInternet";
        public const string WlanSignalQuality = "WlanSignalQuality";
        public const string IsPoorWlanSignal = "IsPoorWlanSignal";
        public const string AirplaneModeState = "AirplaneModeState";
        public const string WlanRadioState = "WlanRadioState";
        public const string DRANOVIOWizUpdateModuleCount = "DRANOVIOWizUpdateModuleCount";
        public const string WindowsUpdateModuleCount = "WindowsUpdateModuleCount";
        public const string LastShutdownType = "LastShutdownType";
        public const string FastStartupState = "FastStartupState";
        public const string CpuUsage = "CpuUsage";
        public const string IsCpuUsageTooHigh = "IsCpuUsageTooHigh";
        public const string MemoryUsage = "MemoryUsage";
        public const string IsMemoryUsageTooHigh = "IsMemoryUsageTooHigh";
        public const string VisualEffectsState = "VisualEffectsState";
        public const string IsColorFilterEnabled = "IsColorFilterEnabled";
        public const string Brightness = "Brightness";
        public const string IsBrightnessTooLow = "IsBrightnessTooLow";
        public const string VolumeLevel = "VolumeLevel";
        public const string IsVolumeTooHigh = "IsVolumeTooHigh";
        public const string IsVolumeTooLow = "IsVolumeTooLow";
        public const string MuteState = "MuteState";
        public const string SoundDeviceState = "SoundDeviceState";
        public const string EarphoneState = "EarphoneState";
        public const string MicMuteState = "MicMuteState";
        public const string MicDeviceCount = "MicDeviceCount";
        public const string IsMicDisabled = "IsMicDisabled";
        public const string HasCATERR = "HasCATERR";
        public const string SystemDiskInfo = "SystemDiskInfo";
        public const string IsSystemDiskSpaceNotEnough = "IsSystemDiskSpaceNotEnough";
        public const string DiskSmartInfo = "DiskSmartInfo";
        public const string IsHDDBadSectorWarning = "IsHDDBadSectorWarning";
        public const string IsHDDBadSectorIncreasing = "IsHDDBadSectorIncreasing";
        public const string IsHDDPowerOnHoursTooLong = "IsHDDPowerOnHoursTooLong";
        public const string IsHDDReadErrorIncreasing = "IsHDDReadErrorIncreasing";
        public const string IsHDDWriteCountTooHigh = "IsHDDWriteCountTooHigh";
        public const string TouchpadState = "TouchpadState";
        public const string TouchpadGesturesState = "TouchpadGesturesState";
        public const string IsTouchpadExist = "IsTouchpadExist";
        public const string OSVersion = "OSVersion";
        public const string IsCDRomSupported = "IsCDRomSupported";
        public const string IsCDRomReady = "IsCDRomReady";
        public const string AppNameList = "AppNameList";
        public const string IsScrollLockOn = "IsScrollLockOn";
        public const string RemovableDiskInfo = "RemovableDiskInfo";
        public const string MonitorInfo = "MonitorInfo";

        /// <summary>
        /// Set up by InitSystemPermissionInfos. The list object is shared, so an Add or Remove
        /// through any reference is seen by every other reader.
        /// </summary>
        public static List<string> SystemPermissionInfos;
        /// <summary>
        /// Holds all 63 keys, in the same order as the constants above.
        /// </summary>
        public static List<string> AllInfos;
        /// <summary>
        /// Holds AllInfos minus TouchpadState, TouchpadGesturesState and IsTouchpadExist, which
        /// leaves 60 keys in the same order.
        /// </summary>
        public static List<string> FirstTimeInfos;
        /// <summary>
        /// Holds only the three touchpad keys. FirstTimeInfos plus SecondTimeInfos gives the 63
        /// keys of AllInfos, with none repeated.
        /// </summary>
        public static List<string> SecondTimeInfos;

        /// <summary>
        /// Builds three separate List instances. The first two lists are written out by hand rather
        /// than one being derived from the other. A key added to AllInfos must also be added to
        /// FirstTimeInfos or SecondTimeInfos, or the two will no longer cover AllInfos.
        /// </summary>
        private static void InitAllInfos()
        {
            // Groups follow the constant declarations one for one, from Model1 through
            // MonitorInfo.
            AllInfos = new List<string>() { Model1, Model11, DeviceType, BatteryErrorState,
		    ACAdapterState, BatteryChargeThresholdInfo, BatteryHealth, IsACAdapterNoCharging, IsPeakShiftActived, IsBatteryDegraded,
	        FilterkeyState, NumLockState, CapsLockState, IsEnglishKeyboardLayout, HasKeyboardDevice, PrimaryMouseButtonState, BLEMouseBatteryLevelInfo, HasLowBatteryMouse,
	        IsConnectToInternet, WlanSignalQuality, IsPoorWlanSignal, AirplaneModeState, WlanRadioState, DRANOVIOWizUpdateModuleCount, WindowsUpdateModuleCount,
	        LastShutdownType, FastStartupState, CpuUsage, IsCpuUsageTooHigh, MemoryUsage, IsMemoryUsageTooHigh,
	        VisualEffectsState, IsColorFilterEnabled, Brightness, IsBrightnessTooLow,
	        VolumeLevel, IsVolumeTooHigh, IsVolumeTooLow, MuteState, SoundDeviceState, EarphoneState, MicMuteState, MicDeviceCount, IsMicDisabled,
	        HasCATERR, SystemDiskInfo, IsSystemDiskSpaceNotEnough, DiskSmartInfo, IsHDDBadSectorWarning, IsHDDBadSectorIncreasing, IsHDDPowerOnHoursTooLong, 
	        IsHDDReadErrorIncreasing, IsHDDWriteCountTooHigh,
	        TouchpadState, TouchpadGesturesState, IsTouchpadExist,
	        OSVersion, IsCDRomSupported, IsCDRomReady, AppNameList, IsScrollLockOn, RemovableDiskInfo, MonitorInfo};

            // Follows the same sequence as AllInfos but leaves out the touchpad trio, so OSVersion
            // comes straight after IsHDDWriteCountTooHigh.
            FirstTimeInfos = new List<string>() { Model1, Model11, DeviceType, BatteryErrorState,
		    ACAdapterState, BatteryChargeThresholdInfo, BatteryHealth, IsACAdapterNoCharging, IsPeakShiftActived, IsBatteryDegraded,
	        FilterkeyState, NumLockState, CapsLockState, IsEnglishKeyboardLayout, HasKeyboardDevice, PrimaryMouseButtonState, BLEMouseBatteryLevelInfo, HasLowBatteryMouse,
	        IsConnectToInternet, WlanSignalQuality, IsPoorWlanSignal, AirplaneModeState, WlanRadioState, DRANOVIOWizUpdateModuleCount, WindowsUpdateModuleCount,
	        LastShutdownType, FastStartupState, CpuUsage, IsCpuUsageTooHigh, MemoryUsage, IsMemoryUsageTooHigh,
	        VisualEffectsState, IsColorFilterEnabled, Brightness, IsBrightnessTooLow,
	        VolumeLevel, IsVolumeTooHigh, IsVolumeTooLow, MuteState, SoundDeviceState, EarphoneState, MicMuteState, MicDeviceCount, IsMicDisabled,
	        HasCATERR, SystemDiskInfo, IsSystemDiskSpaceNotEnough, DiskSmartInfo, IsHDDBadSectorWarning, IsHDDBadSectorIncreasing, IsHDDPowerOnHoursTooLong, 
	        IsHDDReadErrorIncreasing, IsHDDWriteCountTooHigh,
	        OSVersion, IsCDRomSupported, IsCDRomReady, AppNameList, IsScrollLockOn, RemovableDiskInfo, MonitorInfo};

            // Holds exactly the keys that FirstTimeInfos leaves out.
            SecondTimeInfos = new List<string>()
            {
                TouchpadState, TouchpadGesturesState, IsTouchpadExist
            };
        }

        /// <summary>
        /// Builds a list whose membership does not depend on the first/second split. Every one of
        /// its 30 keys is also in FirstTimeInfos, and none is a touchpad key. Keys such as Model1,
        /// VolumeLevel and the keyboard-lock states are left out.
        /// </summary>
        private static void InitSystemPermissionInfos()
        {
            // Entries follow declaration order and skip keys that are not in this set. An example
            // is BatteryErrorState followed by BLEMouseBatteryLevelInfo.
            SystemPermissionInfos = new List<string>()
            {
                BatteryErrorState,
                BLEMouseBatteryLevelInfo,
                HasLowBatteryMouse,
                IsConnectToInternet,
                WlanSignalQuality,
                IsPoorWlanSignal,
                AirplaneModeState,
                WlanRadioState,
                WindowsUpdateModuleCount,
                LastShutdownType,
                FastStartupState,
                CpuUsage,
                IsCpuUsageTooHigh,
                MemoryUsage,
                IsMemoryUsageTooHigh,
                Brightness,
                IsBrightnessTooLow,
                HasCATERR,
                SystemDiskInfo,
                IsSystemDiskSpaceNotEnough,
                DiskSmartInfo,
                IsHDDBadSectorWarning,
                IsHDDBadSectorIncreasing,
                IsHDDPowerOnHoursTooLong,
                IsHDDReadErrorIncreasing,
                IsHDDWriteCountTooHigh,
                OSVersion,
                IsCDRomSupported,
                IsCDRomReady,
                RemovableDiskInfo,
            };
        }

        /// <summary>
        /// Runs once, before the first access to a static field such as AllInfos, even if several
        /// threads touch the class at the same time. Reading a const key does not trigger it,
        /// because const values are compiled into the caller.
        /// </summary>
        static DeviceInfoName()
        {
            // The two init methods write separate fields and build their lists from the constants,
            // not from each other, so their order does not change the result.
            InitAllInfos();

            InitSystemPermissionInfos();
        }
    }
}
