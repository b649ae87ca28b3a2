/*
 * Reports the state of the machine's power adapter and battery by combining the WinRT aggregate
 * battery report, the Windows Forms power status, registry settings and functions exported by a
 * native library. A brand value in the registry routes threshold and health queries either to the
 * Idea path, which yields a fixed threshold pair, or to the Think native calls for battery 1. The
 * public answers, such as IsACAdapterNoCharging, are built by chaining these private queries.
 * Failures are swallowed and turned into defaults: -1 for an unknown threshold or level, Unknown
 * for the adapter, Good for health, and false for the yes/no checks. Power mode events are passed
 * straight to Microsoft.Win32.SystemEvents, so callers subscribe and unsubscribe through this
 * class.
 */
using System;
using System.Runtime.InteropServices;
using Windows.System.Power;
using Windows.Devices.Power;
using SoldaZa.Utils;
using System.Windows.Forms;

namespace SoldaZa.User
{
    public class PowerBattery
    {
        /// <summary>電池停充閥值上限被視為設定過低的基準值</summary>
        private const int _BatteryStopChargeLowThreshold = 80;

        /// <summary>由原生元件取得電池充電閥值的設定資訊</summary>
        [DllImport("NativeWrapper.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "GetBatteryChargeThreshold")]
        private static extern int GetBatteryChargeThreshold(int battnum, ref bool bCapable, ref bool bEnabled, ref int startVal, ref int stopVal);

        /// <summary>由原生元件取得電池充電閥值是否已啟用</summary>
        [DllImport("NativeWrapper.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "IsChargeThresholdEnabled")]
        private static extern bool IsChargeThresholdEnabled();

        /// <summary>由原生元件取得指定電池的健康狀態</summary>
        [DllImport("NativeWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto, EntryPoint = "GetBatteryStatus")]
        private static extern int GetBatteryStatus(int idx);

        /// <summary>由原生元件取得 Idea 品牌機種的電池健康狀態</summary>    
        [DllImport("NativeWrapper.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "GetIdeaBatteryStatus")]
        private static extern int GetIdeaBatteryStatus();

        /// <summary>
        /// 電池停充閥值上限被視為設定過低的基準值
        /// </summary>
        public static int BatteryStopChargeLowThreshold
        {
            // The getter exposes the private constant 80. IsBatteryStopChargeThresholdSetTooLow
            // compares the upper threshold against it, so an upper limit of 80 or less counts as
            // too low.
            get { return _BatteryStopChargeLowThreshold; }
        }

        /// <summary>Idea 品牌機種啟用充電閥值時所使用的固定閥值</summary>
		private static readonly BatteryChargeThreshold IdeaBatteryChargeThreshold = new BatteryChargeThreshold { Low = 75, High = 80 };

        /// <summary>取得主機是否屬於 Idea 品牌機種的布林值</summary>
        /// <returns>回傳表示主機是否屬於 Idea 品牌機種的布林值</returns>
        private static bool IsIdeaBrand()
        {
            // The brand value is lower-cased before the compare, so "Idea", "IDEA" and "idea" all
            // select the Idea path, and any other value selects the Think path. This method has no
            // try block, so an exception from the registry read reaches the callers, which each
            // catch it and keep their defaults.
            return RegeditTools.GetString(MachineBrandRegPath, MachineBrandRegKey).ToLower() == "idea";
        }

        /// <summary>取得 Idea 品牌機種的電池充電閥值資訊</summary>
        /// <returns>回傳 Idea 品牌機種的電池充電閥值資訊</returns>
        private static BatteryChargeThreshold GetBatteryChargeThresholdInfoForIdea()
        {
            try
            {
                // The native function returns only an on/off flag, so an enabled state always
                // yields the fixed 75/80 pair rather than values read from the battery.
                if (IsChargeThresholdEnabled())
                {
                    return IdeaBatteryChargeThreshold;
                }
            }
            catch (Exception) { }

            // A disabled threshold and any exception, such as a failure to load the native
            // library, both end here with -1/-1, the sentinel the callers test for "no threshold".
            return new BatteryChargeThreshold { Low = -1, High = -1 };
        }

        /// <summary>取得 Think 品牌機種的電池充電閥值資訊</summary>
        /// <returns>回傳 Think 品牌機種的電池充電閥值資訊</returns>
        private static BatteryChargeThreshold GetBatteryChargeThresholdInfoForThink()
        {
            try
            {
                // Battery number 1 is queried. The outputs are pre-set to false and -1, so values
                // the call leaves unchanged still read as disabled with no threshold.
                int battnum = 1;
                bool bCapable = false;
                bool bEnabled = false;
                int startVal = -1;
                int stopVal = -1;
                // A return code of 0 is treated as success. Any other code, or a success with the
                // threshold disabled, falls through to -1/-1. Example: success with enabled true,
                // start 40 and stop 60 returns Low 40 and High 60.
                if (GetBatteryChargeThreshold(battnum, ref bCapable, ref bEnabled, ref startVal, ref stopVal) == 0)
                {
                    if (bEnabled)
                    {
                        BatteryChargeThreshold batteryChargeThreshold = new BatteryChargeThreshold();
                        batteryChargeThreshold.Low = startVal;
                        batteryChargeThreshold.High = stopVal;
                        return batteryChargeThreshold;
                    }
                }
            }
            catch (Exception) { }

            return new BatteryChargeThreshold { Low = -1, High = -1 };
        }

        /// <summary>取得電池報告物件</summary>
        /// <returns>回傳電池報告物件</returns>
        private static BatteryReport GetBatteryReport()
        {
            try
            {
                // The aggregate battery combines all installed batteries into one report. If the
                // WinRT call throws, null is returned, and callers treat that as no battery data.
                BatteryReport report = Battery.AggregateBattery.GetReport();
                return report;
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>測試目前電池狀態</summary>
        /// <returns>目前電池狀態的 BatteryStatus 列舉值</returns>
        private static BatteryStatus GetBatteryState()
        {
            // NotPresent is the fallback when no report is available. IsACAdapterNoCharging
            // excludes NotPresent along with Charging and Idle, so a missing report never makes it
            // return true.
            BatteryStatus _acs = BatteryStatus.NotPresent;
            BatteryReport report = GetBatteryReport();
            if (report != null)
            {
                _acs = report.Status;
            }
            return _acs;
        }        

        /// <summary>電池充電閥值是否已啟用且目前電量已達閥值下限</summary>
        /// <returns>回傳表示電池充電閥值是否正在阻擋充電的判斷值</returns>
        private static bool IsBatteryChargeThresholdWork()
        {
            // The threshold counts as holding charge back once the level has reached the lower
            // threshold. Example: Low 75 with a level of 78 gives true. A level of 70 gives false.
            // An unknown threshold (Low -1) gives false whatever the level.
            BatteryChargeThreshold threshold = GetBatteryChargeThresholdInfo();
            int batteryLevel = GetBatteryLevel();
            if (threshold.Low != -1 && threshold.Low <= batteryLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>回傳從指定路徑之下指定的兩個機碼各自取得的日期值與時間值所合併的字串</summary>
        /// <param name="path">機碼路徑</param>
        /// <param name="date">專放日期的機碼名稱</param>
        /// <param name="time">專放時間的機碼名稱</param>
        /// <returns>回傳從指定路徑之下指定的兩個機碼各自取得的日期值與時間值所合併的字串</returns>
        private static string GetDateTimeFromReg(string path, string date, string time)
        {            
            // Both values are read under the same path and joined with one space into a single
            // string for DateTime.Parse. If either value is empty, the result is empty, which
            // CheckPeakSettingShiftDate treats as no valid period.
            string Date = RegeditTools.GetString(path, date);
            string Time = RegeditTools.GetString(path, time);
            string DateTime = string.Empty;
            if (Date != string.Empty && Time != string.Empty)
            {
                DateTime = Date + " " + Time;
            }
            return DateTime;
        }

        /// <summary>查核峰谷轉移機制的設定項之下的峰谷轉移日期是否在正常範圍</summary>
        /// <returns>回傳表達峰谷轉移日期是否在正常範圍內的布林值</returns>
        private static bool CheckPeakSettingShiftDate()
        {
            //取得時間字串
            string PeakStartDateTime = GetDateTimeFromReg(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftStartDateValueRegKey, BatteryPeakShiftStartTimeValueRegKey);
            // Both the start and end strings are needed. If either half is missing, the range
            // cannot be checked and the period is reported as inactive.
            string PeakEndDateTime = GetDateTimeFromReg(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftEndDateValueRegKey, BatteryPeakShiftEndTimeValueRegKey);
            if (PeakStartDateTime == string.Empty || PeakEndDateTime == string.Empty)
            {
                return false;
            }

            //轉換為時間
            DateTime StrartTime = DateTime.Parse(PeakStartDateTime);
            // DateTime.Parse throws on text it cannot read in the current culture. This method
            // does not catch that, so the catch in IsPeakShiftActived turns a malformed value into
            // "not active".
            DateTime EndTime = DateTime.Parse(PeakEndDateTime);
            // Now is local time, so the stored values are compared as local times, and the range
            // is inclusive at both ends.
            DateTime Now = DateTime.Now;

            //比較時間是否合法
            if (StrartTime <= Now && Now <= EndTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>查核峰谷轉移機制的設定項之下的峰谷轉移時間是否在正常範圍</summary>
        /// <returns>回傳表達峰谷轉移時間是否在正常範圍內的布林值</returns>
        private static bool CheckPeakSettingShiftTime()
        {
            //取得時間字串
            string PeakStartDateTime = RegeditTools.GetString(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftNonChargeStartTimeValueRegKey);
            // Unlike the date check, each of these is a single registry string holding only a time
            // of day.
            string PeakEndDateTime = RegeditTools.GetString(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftNonChargeEndTimeValueRegKey);
            if (PeakStartDateTime == string.Empty || PeakEndDateTime == string.Empty)
            {
                return false;
            }

            //轉換為時間
            DateTime StrartTime = DateTime.Parse(PeakStartDateTime);
            // DateTime.Parse gives a time-only string today's date, so this checks the current
            // time of day against a daily window. Example: a non-charge start of 13:00 and end of
            // 16:00 gives true with the clock at 14:30 and false at 16:01.
            DateTime EndTime = DateTime.Parse(PeakEndDateTime);
            DateTime Now = DateTime.Now;

            //比較時間是否合法
            if (StrartTime <= Now && Now <= EndTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>峰谷轉移設定所在的機碼路徑</summary>
        private static readonly string BatteryPeakShiftSettingValueRegPath = @"\HKEY_LOCAL_MACHINE\SOFTWARE\NEC\PeakShiftTool\Setting";

        /// <summary>峰谷轉移啟用與否的機碼名稱</summary>
        private static readonly string BatteryPeakShiftSettingValueRegKey = "UsePeakShift";

        /// <summary>峰谷轉移開始日期的機碼名稱</summary>
        private static readonly string BatteryPeakShiftStartDateValueRegKey = "StartDate";

        /// <summary>峰谷轉移開始時間的機碼名稱</summary>
        private static readonly string BatteryPeakShiftStartTimeValueRegKey = "StartTime";

        /// <summary>峰谷轉移結束日期的機碼名稱</summary>
        private static readonly string BatteryPeakShiftEndDateValueRegKey = "EndDate";

        /// <summary>峰谷轉移結束時間的機碼名稱</summary>
        private static readonly string BatteryPeakShiftEndTimeValueRegKey = "EndTime";

        /// <summary>峰谷轉移停止充電結束時間的機碼名稱</summary>
        private static readonly string BatteryPeakShiftNonChargeEndTimeValueRegKey = "NonChargeEndTime";

        /// <summary>峰谷轉移停止充電開始時間的機碼名稱</summary>
        private static readonly string BatteryPeakShiftNonChargeStartTimeValueRegKey = "NonChargeStartTime";

        /// <summary>機碼之中顯示主機品牌的路徑</summary>
        private static readonly string MachineBrandRegPath = @"\HKEY_LOCAL_MACHINE\SOFTWARE\NEC\MachineInfo";

        /// <summary>顯示主機品牌的機碼名稱</summary>
        private static readonly string MachineBrandRegKey = "Brand";

        /// <summary>提供 ACState 枚舉型別以提供回傳主機端電源供應器的連線狀態的所需列舉值</summary>
        public enum ACState
        {
            /// <summary>主機端電源供應器的連線狀態為已連線</summary>
            Connected,

            /// <summary>主機端電源供應器的連線狀態為未連線</summary>
            Disconnected,

            /// <summary>主機端電源供應器的連線狀態為未知</summary>
            Unknown = -1
        }

        /// <summary>電池充電閥值的結構型別</summary>
        public struct BatteryChargeThreshold
        {
            /// <summary>電池充電閥值下限的整數數值</summary>
            public int Low;

            /// <summary>電池充電閥值上限的整數數值</summary>
            public int High;
        }

        /// <summary>提供 BatteryHealth 枚舉型別以提供回傳主機所配備電池的健康狀態的所需列舉值</summary>
        public enum BatteryHealth
        {
            /// <summary>主機所配備電池的健康狀態為未知</summary>
            Unknown = -1,

            /// <summary>主機所配備電池的健康狀態為良好</summary>
            Good,

            /// <summary>主機所配備電池的健康狀態為普通</summary>
            Fair,

            /// <summary>主機所配備電池的健康狀態為不佳</summary>
            Poor
        }

        /// <summary>取得主機端電源供應器的連線狀態</summary>
        /// <returns>回傳主機端電源供應器的 ACState 枚舉型別物件</returns>
        [LoggingAttribute]
        public static ACState GetACAdapterState()
        {
            // Unknown is kept when the status is neither Online nor Offline, for example
            // PowerLineStatus.Unknown, or when reading the status throws.
            ACState _acs = ACState.Unknown;
            try
            {
                PowerLineStatus status = SystemInformation.PowerStatus.PowerLineStatus;

                if (status == PowerLineStatus.Offline)
                {
                    _acs = ACState.Disconnected;
                }
                else if (status == PowerLineStatus.Online)
                {
                    _acs = ACState.Connected;
                }
            }
            catch (Exception) { }

            return _acs;
        }

        /// <summary>取得目前電池充電閥值的資訊</summary>
        /// <returns>回傳目前電池充電閥值的資訊</returns>
        [LoggingAttribute]
        public static BatteryChargeThreshold GetBatteryChargeThresholdInfo()
        {
            // The result starts as -1/-1. The brand check can throw past the helpers' own catches,
            // and when it does, this sentinel is still what gets returned.
            BatteryChargeThreshold threshold = new BatteryChargeThreshold { Low = -1, High = -1 };
            try
            {
                if (IsIdeaBrand())
                {
                    BatteryChargeThreshold batteryChargeThreshold = GetBatteryChargeThresholdInfoForIdea();
                    threshold.Low = batteryChargeThreshold.Low;
                    threshold.High = batteryChargeThreshold.High;
                }
                else
                {
                    BatteryChargeThreshold batteryChargeThreshold = GetBatteryChargeThresholdInfoForThink();
                    threshold.Low = batteryChargeThreshold.Low;
                    threshold.High = batteryChargeThreshold.High;
                }
            }
            catch (Exception) { }

            return threshold;
        }

        /// <summary>取得目前電池電量</summary>
        /// <returns>回傳目前電池電量</returns>
        [LoggingAttribute]
        public static int GetBatteryLevel()
        {
            int bat = -1;
            try
            {
                // The percent uses integer arithmetic, so 29,999 of 40,000 mWh gives 74, not 75. A
                // full-charge capacity of 0 throws DivideByZeroException, which the catch turns
                // into -1.
                BatteryReport report = GetBatteryReport();
                if (report == null)
                {
                    return bat;
                }
                else
                {
                    // The remaining capacity as a percent of the full charge. When either is not
                    // reported, the nullable access throws, and the catch leaves the result at -1.
                    bat = report.RemainingCapacityInMilliwattHours.Value * 100 / report.FullChargeCapacityInMilliwattHours.Value;
                }
            }
            catch (Exception) { }

            return bat;
        }        

        /// <summary>取得電池健康狀態</summary>
        /// <returns>回傳電池健康狀態</returns>
        [LoggingAttribute]
        public static BatteryHealth GetBatteryHealth()
        {
            // Good is the starting value, so when a native call throws, for example because the
            // library cannot load, the battery is reported as Good rather than Unknown. The native
            // integer is cast directly: -1 Unknown, 0 Good, 1 Fair, 2 Poor.
            BatteryHealth BatteryHealth = BatteryHealth.Good;
            try
            {
                if (IsIdeaBrand())
                {
                    // The Idea function takes no battery index. The Think path asks for battery 1,
                    // the same battery as the threshold query.
                    BatteryHealth = (BatteryHealth)GetIdeaBatteryStatus();
                }
                else
                {
                    //Think brand
                    BatteryHealth = (BatteryHealth)GetBatteryStatus(1);
                }
            }
            catch (Exception) { }

            return BatteryHealth;
        }

        /// <summary>主機已連線電源且電腦仍然沒有在充電則回傳 true 否則回傳 false</summary>
        /// <returns>回傳表示主機已連線電源但仍無法充電的布林值</returns>
        [LoggingAttribute]
        public static bool IsACAdapterNoCharging()
        {
            try
            {
                // Each step exits early with false if one of these holds: no connected adapter; a
                // battery that is charging, idle or absent; a threshold that is holding charge; or
                // an active peak-shift period. Only a connected adapter with a battery in any
                // other state, and none of those conditions, returns true.
                if (GetACAdapterState() != ACState.Connected)
                {
                    return false;
                }

                BatteryStatus psBatteryStatus = GetBatteryState();
                // Example: the adapter is connected, the status is Discharging, Low is 75, the
                // level is 60 and peak shift is off, which reaches true. The same case with a
                // level of 80 stops at the threshold check.
                if (psBatteryStatus == BatteryStatus.Charging || psBatteryStatus == BatteryStatus.Idle || psBatteryStatus == BatteryStatus.NotPresent)
                {
                    return false;
                }

                if (IsBatteryChargeThresholdWork())
                {
                    return false;
                }

                if (IsPeakShiftActived())
                {
                    return false;
                }

                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>電池峰谷轉移已啟用且目前在其期間內時則回傳 true 否則回傳 false</summary>
        /// <returns>回傳表示電池峰谷轉移已啟用的布林值</returns>
        [LoggingAttribute]
        public static bool IsPeakShiftActived()
        {
            bool UsePeakShift = false;
            try
            {
                // The setting must be the integer 1, and both the date range and the daily window
                // must contain the current moment. The && chain short-circuits, so the time window
                // is read only after the date range passes. A parse failure in either check is
                // caught and leaves false.
                int? UsePeakShiftConfig = RegeditTools.GetInt(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftSettingValueRegKey);
                if (UsePeakShiftConfig != null && UsePeakShiftConfig == 1 && CheckPeakSettingShiftDate() && CheckPeakSettingShiftTime())
                {
                    UsePeakShift = true;
                }
            }
            catch (Exception) { }

            return UsePeakShift;
        }

        /// <summary>電池健康狀態為不佳時則回傳 true 否則回傳 false</summary>
        /// <returns>回傳表示電池已衰退的布林值</returns>
        [LoggingAttribute]
        public static bool IsBatteryDegraded()
        {
            // Only Poor counts. Fair, Unknown, and the Good fallback used on errors all give
            // false.
            if (GetBatteryHealth() == BatteryHealth.Poor)
            {
                return true;
            }

            return false;
        }

        /// <summary>電池充電閥值上限已設定且不大於停充閥值基準值則回傳 true 否則回傳 false</summary>
        /// <returns>回傳表示電池充電閥值上限是否設定過低的布林值</returns>
        [LoggingAttribute]
        public static bool IsBatteryStopChargeThresholdSetTooLow()
        {
            try
            {
                BatteryChargeThreshold threshold = GetBatteryChargeThresholdInfo();
                // Example: the Idea path with thresholds enabled returns High 80, which is not
                // above 80, so this returns true. A Think battery with High 90 gives false, and -1
                // (unknown) gives false.
                if (threshold.High != -1 && threshold.High <= BatteryStopChargeLowThreshold)
                {
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>訂閱電源模式變更通知。</summary>
        /// <param name="SystemEvents_PowerModeChanged">電源模式變更事件處理常式</param>
        public static void RegisterPowerModeChangedEvent(Microsoft.Win32.PowerModeChangedEventHandler SystemEvents_PowerModeChanged)
        {
            try
            {
                // PowerModeChanged is a static event, so the handler stays referenced until
                // UnRegisterPowerModeChangedEvent removes it with an equal delegate, meaning the
                // same method and target.
                Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            }
            catch (Exception) { }
        }


        /// <summary>取消訂閱電源模式變更通知。</summary>
        /// <param name="SystemEvents_PowerModeChanged">電源模式變更事件處理常式</param>
        public static void UnRegisterPowerModeChangedEvent(Microsoft.Win32.PowerModeChangedEventHandler SystemEvents_PowerModeChanged)
        {
            try
            {
                // Removing a handler that was never added does nothing, and any exception is
                // swallowed, so callers get no signal of failure.
                Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            }
            catch (Exception) { }
        }
    }
}
