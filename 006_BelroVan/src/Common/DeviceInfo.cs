using System;

using Newtonsoft.Json;

namespace BelroVan.Common
{
    /// <summary>
    /// Plain data bag of raw readings and the flags derived from them. No property checks its
    /// range, so the ranges given in these comments are not enforced here.
    /// </summary>
    public class DeviceInfo
    {
        // 科技者等级：BB(Build-to-Build / 未出货的机器)，区分CLKN 老机器，可用于区分问题是否为老机器带来的
        public string Model1 { get; set; }
        // 1U/1T/1P/1M
        public string Model11 { get; set; }
        //device type
        public string DeviceType { get; set; }

        // 电池电量检测适配器状态
        public string BatteryErrorState { get; set; }
        // 0:适配器正常插入, 1:适配器检测异常插入, 2:适配器不正常插入
        // 3:适配器未插入, 4:电池信息获取错误, 5:未定义
        public int ACAdapterState { get; set; }

        /// <summary>
        /// Has its own DeviceInfoItemType case, so wrapping it in a DeviceInfoItem round-trips it
        /// as an object.
        /// </summary>
        public BatteryChargeThreshold BatteryChargeThresholdInfo { get; set; }

        // 电池劣化状态 "L0"， "L1"， "L2"， "L3"
        public string BatteryHealth { get; set; }

        // 是否连接电源但不充电
        public bool IsACAdapterNoCharging { get; set; }

        // 电池能量削减控制状态，只针对笔记本机型
        public bool IsPeakShiftActived { get; set; }
        // 电池劣化到 L2 以上
        public bool IsBatteryDegraded { get; set; }

        // FilterkeyState
        public int FilterkeyState { get; set; }

        // NumLockState
        public string NumLockState { get; set; }

        // CapsLockState
        public string CapsLockState { get; set; }

        // 是否是英文键盘
        public bool IsEnglishKeyboardLayout { get; set; }

        public bool HasKeyboardDevice { get; set; }

        // IsPrimaryMouseButtonLeft, 0:error, 1:left, 2:right
        public int PrimaryMouseButtonState { get; set; }
        
        // 蓝牙鼠标的电量 -1 means no this kind of mouse
        public int BLEMouseBatteryLevelInfo { get; set; }

        // 蓝牙鼠标是否低电量 Battery Percentage < 15 && > 0
        public bool HasLowBatteryMouse { get; set; }

        // 是否连接到Internet
        public bool IsConnectToInternet { get; set; }
       
        // WlanLinkQuality info
        public uint WlanSignalQuality { get; set; }

        // WiFi信号等级： 0~39：如果<30的话强制引导离开本位置
        public bool IsPoorWlanSignal { get; set; }

        // 飞行模式状态 ON/OFF
        public string AirplaneModeState { get; set; }

        // WIFI开关状态
        public int WlanRadioState { get; set; }

        // IntalledSWHasUpdate
        public int DRANOVIOWizUpdateModuleCount { get; set; }

        // Windows Update is REQUIRED
        public int WindowsUpdateModuleCount { get; set; }

        // Shutdown -> FastStartup, Restart -> Restart，Unknown 为未知
        public string LastShutdownType { get; set; }

        // Fast startup ON/OFF
        public int FastStartupState { get; set; }

        // CPU Usage
        public double CpuUsage { get; set; }
        // 百分占比: > 90%
        public bool IsCpuUsageTooHigh { get; set; }
        
        // Memory usage
        public double MemoryUsage { get; set; }
        // 百分占比: > 90%
        public bool IsMemoryUsageTooHigh { get; set; }


        // 画面效果设置: Dynamic Contract/Night Light/其他
        public int VisualEffectsState { get; set; }

        // 色彩滤镜效果 ON/OFF
        public bool IsColorFilterEnabled { get; set; }

        // LCD 亮度 0~100
        public int Brightness { get; set; }

        // loudspeaker sound下，diff>30 时
        public bool IsBrightnessTooLow { get; set; }

        public int VolumeLevel { get; set; }
        // loudspeaker sound下，diff>30 且 >20
        public bool IsVolumeTooHigh { get; set; }
        // loudspeaker sound下，diff>30 且 <10
        public bool IsVolumeTooLow { get; set; }

        // 0-正常 1-静音
        public string MuteState { get; set; }

        // NoSoundDevice: true/false/unknown 
        public string SoundDeviceState { get; set; }

        // yes/no/unknown
        public string EarphoneState { get; set; }


        // MicMuted: true/false/unknown 
        public string MicMuteState { get; set; }

        // 麦克风数量,为0时获取出错!
        public int MicDeviceCount { get; set; }

        // MicMuted && MicCount != 0
        public bool IsMicDisabled { get; set; }

        // CATERR# 状态
        public bool HasCATERR { get; set; }

        // System disk info
        public string SystemDiskInfo { get; set; }
        // bLowDiskSpace 发出警告
        public bool IsSystemDiskSpaceNotEnough { get; set; }

        // Disk Smart info, save the other parameters, if more than one disk, reset this value
        public string DiskSmartInfo { get; set; }
        // AttributeId 5,197,198 from "SELECT * FROM MSStorageDriver_FailurePredictStatus"
        public bool IsHDDBadSectorWarning { get; set; }
        // 5,197,198 change compare the config value at local data base
        public bool IsHDDBadSectorIncreasing { get; set; }
        // Poweronhours > 1.5-year 15000 [point touchpad]
        public bool IsHDDPowerOnHoursTooLong { get; set; }
        // Read_Error_Rate
        public bool IsHDDReadErrorIncreasing { get; set; }
        // lWriteTimes more than 4G
        public bool IsHDDWriteCountTooHigh { get; set; }


        // constTouchpadDisabled
        public string TouchpadState { get; set; }
        //Touchpad gesture configuration enabled or not
        public bool TouchpadGesturesState { get; set; }
        // yes/no
        public bool IsTouchpadExist { get; set; }


        // OSVersion : win10 x64   
        public string OSVersion { get; set; }

        // SuperDrive、ExternalFDD、Internal DVD (vendor)
        public bool IsCDRomSupported { get; set; }
        // IsCdRomReady
        public bool IsCDRomReady { get; set; }

        // Remind Application < 20
        // App disc and internal disk
        public string[] AppNameList { get; set; }

        // bScrollLockCtrlPanelLED
        public bool IsScrollLockOn { get; set; }

        // Removable Disk Info
        public string RemovableDiskInfo { get; set; }

        //monitor info
        public string MonitorInfo { get; set; }
    }

    /// <summary>
    /// One named reading stored as JSON text plus a type tag, so values of different types can
    /// share one uniform shape.
    /// </summary>
    public class DeviceInfoItem
    {
        /// <summary>
        /// Lets serializers build an empty item and fill the properties afterwards. InfoValue stays
        /// null until set.
        /// </summary>
        public DeviceInfoItem()
        { }
        /// <summary>
        /// type should be the declared type of value. A type not handled by ToDeviceInfoItemType,
        /// or a null type, becomes Undefine, and GetValue then returns null.
        /// </summary>
        public DeviceInfoItem(string name, object value, Type type)
        {
            InfoName = name;
            // Stored as JSON text, for example true becomes true, 42 becomes 42, abc becomes "abc"
            // with quotes, and null becomes null.
            InfoValue = JsonConvert.SerializeObject(value);
            InfoType = type.ToDeviceInfoItemType();
        }

        public string InfoName { get; set; }
        public string InfoValue { get; set; }
        public DeviceInfoItemType InfoType { get; set; }

        /// <summary>
        /// Reverses the constructor: parses InfoValue according to InfoType. Set InfoValue before
        /// calling whenever the tag is a known type.
        /// </summary>
        public object GetValue()
        {
            object value = null;
            // The boxed result has exactly the tagged type, so an unboxing cast must name it. A
            // UInt item cannot be cast straight to int.
            switch (this.InfoType)
            {
                case DeviceInfoItemType.String:
                    value = JsonConvert.DeserializeObject<string>(this.InfoValue);
                    break;
                case DeviceInfoItemType.Bool:
                    value = JsonConvert.DeserializeObject<bool>(this.InfoValue);
                    break;
                case DeviceInfoItemType.Int:
                    value = JsonConvert.DeserializeObject<int>(this.InfoValue);
                    break;
                case DeviceInfoItemType.UInt:
                    value = JsonConvert.DeserializeObject<uint>(this.InfoValue);
                    break;
                case DeviceInfoItemType.Float:
                    value = JsonConvert.DeserializeObject<float>(this.InfoValue);
                    break;
                case DeviceInfoItemType.Double:
                    value = JsonConvert.DeserializeObject<double>(this.InfoValue);
                    break;
                case DeviceInfoItemType.BatteryChargeThreshold:
                    value = JsonConvert.DeserializeObject<BatteryChargeThreshold>(this.InfoValue);
                    break;
                case DeviceInfoItemType.StringArray:
                    value = JsonConvert.DeserializeObject<string[]>(this.InfoValue);
                    break;
                default:
                    break;
            }

            return value;
        }
    }

    public static class TypeExtension
    {
        /// <summary>
        /// Matches exact types only, so subclasses and nullable forms such as int? map to Undefine.
        /// A new type also needs a case in GetValue, or its items read back as null.
        /// </summary>
        public static DeviceInfoItemType ToDeviceInfoItemType(this Type type)
        {
            if (type == typeof(string))
            {
                return DeviceInfoItemType.String;
            }
            if (type == typeof(bool))
            {
                return DeviceInfoItemType.Bool;
            }
            if (type == typeof(int))
            {
                return DeviceInfoItemType.Int;
            }
            if (type == typeof(uint))
            {
                return DeviceInfoItemType.UInt;
            }
            if (type == typeof(float))
            {
                return DeviceInfoItemType.Float;
            }
            if (type == typeof(double))
            {
                return DeviceInfoItemType.Double;
            }
            if (type == typeof(BatteryChargeThreshold))
            {
                return DeviceInfoItemType.BatteryChargeThreshold;
            }
            if (type == typeof(string[]))
            {
                return DeviceInfoItemType.StringArray;
            }
            return DeviceInfoItemType.Undefine;
        }
    }

}
