/*
 * Holds one sample value per device info key. TestDeviceInfo has a settable property named after
 * each of the 63 DeviceInfoName constants, typed with the kinds that DeviceInfoItemType lists.
 * Examples are uint for WlanSignalQuality, float for CpuUsage, string[] for AppNameList and the
 * BatteryChargeThreshold struct for BatteryChargeThresholdInfo. Nothing here fills or checks the
 * values, so unset reference properties stay null and value properties stay 0 or false.
 */
namespace BelroVan.Common
{
    /// <summary>
    /// Is a mutable struct, so the BatteryChargeThresholdInfo getter returns a copy. The compiler
    /// rejects writing info.BatteryChargeThresholdInfo.Low directly, so assign a whole new struct
    /// instead.
    /// </summary>
    public struct BatteryChargeThreshold
    {
        public int Low;
        public int High;

        /// <summary>
        /// Formats as [Low:High] with plain integer text. For example, Low 40 and High 80 give
        /// "[40:80]", and a default struct gives "[0:0]". Nothing requires Low to be at most High.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}:{1}]", Low, High);
        }
    }

    public class TestDeviceInfo
    {
        // 機種名
        public string Model1 { get; set; }
        // 機種別名
        public string Model11 { get; set; }
        // 本体タイプ
        public string DeviceType { get; set; }
        // バッテリー状態
        public string BatteryErrorState { get; set; }
        // ACアダプター
        public int ACAdapterState { get; set; }
        // バッテリー残量
        public BatteryChargeThreshold BatteryChargeThresholdInfo { get; set; }
        // PowerShare機能
        public string BatteryHealth { get; set; }
        public bool IsACAdapterNoCharging { get; set; }
        public bool IsPeakShiftActived { get; set; }
        // バッテリー劣化
        public bool IsBatteryDegraded { get; set; }

        // キーボード
        //　キー操作補助機能
        public int FilterkeyState { get; set; }
        // Num Lockキー
        public string NumLockState { get; set; }
        // Caps Lockキー
        public string CapsLockState { get; set; }
        // キーボード配列
        public bool IsEnglishKeyboardLayout { get; set; }
        public bool HasKeyboardDevice { get; set; }
        public int PrimaryMouseButtonState { get; set; }
        /// <summary>
        /// This property is a single int, unlike the per-device MouseBatteryLevelInfo struct.
        /// </summary>
        public int BLEMouseBatteryLevelInfo { get; set; }
        public bool HasLowBatteryMouse { get; set; }

        // ネットワーク
        // インターネット接続
        public bool IsConnectToInternet { get; set; }

        //　無線LAN電波強度
        public uint WlanSignalQuality { get; set; }

        //　機内モード
        //　無線LAN
        public bool IsPoorWlanSignal { get; set; }
        public string AirplaneModeState { get; set; }
        public int WlanRadioState { get; set; }

        // Windows UpdateとLAVIE Wiz 更新
        public int DRANOVIOWizUpdateModuleCount { get; set; }
        public int WindowsUpdateModuleCount { get; set; }

        // システム
        // シャットダウンの種類
        public string LastShutdownType { get; set; }
        // 高速スタートアップ
        public int FastStartupState { get; set; }

        // CPU使用率
        public float CpuUsage { get; set; }
        /// <summary>
        /// Each Is...TooHigh or Is...TooLow flag is a separate property. Setting CpuUsage,
        /// MemoryUsage, Brightness or VolumeLevel does not update its flag, so set both.
        /// </summary>
        public bool IsCpuUsageTooHigh { get; set; }

        // メモリー使用率
        public float MemoryUsage { get; set; }
        public bool IsMemoryUsageTooHigh { get; set; }

        // 見栄え優先
        public int VisualEffectsState { get; set; }

        // 色フィルター
        public bool IsColorFilterEnabled { get; set; }
        // 画面明るさ
        public int Brightness { get; set; }
        public bool IsBrightnessTooLow { get; set; }

        // サウンド
        // 音量
        public int VolumeLevel { get; set; }
        public bool IsVolumeTooHigh { get; set; }
        public bool IsVolumeTooLow { get; set; }

        // ミュート
        public string MuteState { get; set; }

        // 出力デバイスの確認
        public string SoundDeviceState { get; set; }
        public string EarphoneState { get; set; }

        // マイク
        public string MicMuteState { get; set; }
        public int MicDeviceCount { get; set; }
        public bool IsMicDisabled { get; set; }

        // ハードウェア
        // CPU熱暴走
        public bool HasCATERR { get; set; }

        // システムディスク空き容量(システム用・個人用)
        public string SystemDiskInfo { get; set; }
        public bool IsSystemDiskSpaceNotEnough { get; set; }
        // ストレージ残寿命
        public string DiskSmartInfo { get; set; }
        // 正常性に警告のついた不良セクタ
        public bool IsHDDBadSectorWarning { get; set; }
        // 不良セクタの数の増加
        public bool IsHDDBadSectorIncreasing { get; set; }
        // 稼働時間
        public bool IsHDDPowerOnHoursTooLong { get; set; }
        // 読み取りエラー
        public bool IsHDDReadErrorIncreasing { get; set; }
        // 書き込み 総数
        public bool IsHDDWriteCountTooHigh { get; set; }

        // タッチパッド
        // ジェスチャ状態
        public string TouchpadState { get; set; }
        public bool TouchpadGesturesState { get; set; }
        public bool IsTouchpadExist { get; set; }

        // OSver
        public string OSVersion { get; set; }
        public bool IsCDRomSupported { get; set; }
        public bool IsCDRomReady { get; set; }
        /// <summary>
        /// Starts as null, so code that enumerates it must check for null or assign it first.
        /// </summary>
        public string[] AppNameList { get; set; }
        public bool IsScrollLockOn { get; set; }
        public string RemovableDiskInfo { get; set; }
        public string MonitorInfo { get; set; }
    }
}
