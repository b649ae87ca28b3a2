/*
 * Decides whether a battery peak-shift schedule is in force right now, and counts batteries
 * through WMI. IsPeakShiftActive calls GetBatteryPeakShiftSettingState. That method reads an
 * on/off flag from the registry, then requires a date window and a daily non-charge window both to
 * contain the current local time. GetDateTimeFromReg joins separate stored date and time values
 * into one parseable string. Registry reads go through RegeditTools, and any exception along this
 * path ends as Unknown, which IsPeakShiftActive reports as false.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace SoldaZa.Utils
{
    class BatteryTools
    {
        [DllImport("NativeWrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetBatteryChargeThreshold(int battnum, ref bool bCapable, ref bool bEnabled, ref int startVal, ref int stopVal);

        [DllImport("NativeWrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool IsChargeThresholdEnabled();

        [DllImport("NativeWrapper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        static extern int GetBatteryStatus(int idx);

        [DllImport("NativeWrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetIdeaBatteryStatus();

        /// <summary>
        /// Registry key that holds the flag and every window value read below; the other key-name
        /// constants are value names under this key.
        /// </summary>
        private static readonly string BatteryPeakShiftSettingValueRegPath = @"\HKEY_LOCAL_MACHINE\SOFTWARE\NEC\PeakShiftTool\Setting";
        private static readonly string BatteryPeakShiftSettingValueRegKey = "UsePeakShift";

        private static readonly string BatteryPeakShiftStartDateValueRegKey = "StartDate";
        private static readonly string BatteryPeakShiftStartTimeValueRegKey = "StartTime";
        private static readonly string BatteryPeakShiftEndDateValueRegKey = "EndDate";
        private static readonly string BatteryPeakShiftEndTimeValueRegKey = "EndTime";
        private static readonly string BatteryPeakShiftNonChargeEndTimeValueRegKey = "NonChargeEndTime";
        private static readonly string BatteryPeakShiftNonChargeStartTimeValueRegKey = "NonChargeStartTime";

        private static readonly string MachineBrandRegPath = @"\HKEY_LOCAL_MACHINE\SOFTWARE\NEC\MachineInfo";
        private static readonly string MachineBrandRegKey = "Brand";
        private const int InitialValue_ = 0x39610389;
        private const int BatteryChargeThreshold = 80;

        /// <summary>
        /// Unknown marks a failure while reading or parsing, which is kept apart from a schedule
        /// that is simply off.
        /// </summary>
        private enum BatteryPeakShiftSettingState
        {
            Unknown = -1,
            NotOnPeakShift = 0,
            OnPeakShift = 1
        };

        internal class System
        {
            /// <summary>
            /// Asks WMI for Win32_Battery instances and returns their count; a failed query of any
            /// kind gives 0, the same as a machine with no battery.
            /// </summary>
            public static int GetBatteryCount()
            {
                int BatteryCount = 0;
                try
                {
                    using ManagementClass win32Battery = new ManagementClass("Win32_Battery");
                    using ManagementObjectCollection batteryInstances = win32Battery.GetInstances();
                    BatteryCount = batteryInstances.Count;
                }
                catch (Exception)
                {

                }

                return BatteryCount;
            }

            /// <summary>
            /// Collapses the three-state result to a bool: only OnPeakShift gives true, so Unknown
            /// and NotOnPeakShift both read as inactive.
            /// </summary>
            public static bool IsPeakShiftActive()
            {
                bool IsActive = false;
                try
                {
                    if (GetBatteryPeakShiftSettingState() == BatteryPeakShiftSettingState.OnPeakShift)
                    {
                        IsActive = true;
                    }
                }
                catch (Exception)
                {

                }

                return IsActive;
            }

            private static BatteryPeakShiftSettingState GetBatteryPeakShiftSettingState()
            {
                try
                {
                    int? SettingValue = RegeditTools.GetInt(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftSettingValueRegKey);
                    
                    // All three conditions must hold: the flag equals 1, the date window contains
                    // now, and the daily window contains now. The checks short-circuit left to
                    // right, so the windows are parsed only when the flag is 1.
                    if (SettingValue != null && SettingValue == 1 && CheckPeakSettingShiftDate() && CheckPeakSettingShiftTime())
                    {
                        return BatteryPeakShiftSettingState.OnPeakShift;
                    }
                }
                catch (Exception)
                {
                    // Reached when a registry read or a DateTime.Parse inside either window check
                    // throws, for example on a stored date that cannot be parsed.
                    return BatteryPeakShiftSettingState.Unknown;
                }
                return BatteryPeakShiftSettingState.NotOnPeakShift;
            }

            /// <summary>
            /// Window runs from StartDate StartTime to EndDate EndTime.
            /// </summary>
            public static bool CheckPeakSettingShiftDate()
            {
                string BatteryPeakShiftSettingStart = GetDateTimeFromReg(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftStartDateValueRegKey, BatteryPeakShiftStartTimeValueRegKey);
                string BatteryPeakShiftSettingEnd = GetDateTimeFromReg(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftEndDateValueRegKey, BatteryPeakShiftEndTimeValueRegKey);
                // If either bound comes back empty, the window counts as closed.
                if (BatteryPeakShiftSettingStart == string.Empty || BatteryPeakShiftSettingEnd == string.Empty)
                {
                    return false;
                }
                // Bounds are inclusive and compared with local time. With values D1, T1, D2 and
                // T2, now must lie between "D1 T1" and "D2 T2". A bound that does not parse throws
                // here rather than returning false.
                DateTime StartTime = DateTime.Parse(BatteryPeakShiftSettingStart);
                DateTime EndTime = DateTime.Parse(BatteryPeakShiftSettingEnd);
                DateTime NowTime = DateTime.Now;
                if (StartTime <= NowTime && NowTime <= EndTime)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Parses the non-charge start and end values on their own. When a value holds only a
            /// time of day, DateTime.Parse fills in today's date, so the check compares against
            /// today's clock time.
            /// </summary>
            public static bool CheckPeakSettingShiftTime()
            {
                string BatteryPeakShiftSettingStart = RegeditTools.GetString(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftNonChargeStartTimeValueRegKey);
                string BatteryPeakShiftSettingEnd = RegeditTools.GetString(BatteryPeakShiftSettingValueRegPath, BatteryPeakShiftNonChargeEndTimeValueRegKey);
                if (BatteryPeakShiftSettingStart == string.Empty || BatteryPeakShiftSettingEnd == string.Empty)
                {
                    return false;
                }
                DateTime StartTime = DateTime.Parse(BatteryPeakShiftSettingStart);
                DateTime EndTime = DateTime.Parse(BatteryPeakShiftSettingEnd);
                DateTime NowTime = DateTime.Now;
                if (StartTime <= NowTime && NowTime <= EndTime)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Returns the date and time joined by one space, or string.Empty unless both values
            /// are non-empty. The callers test for string.Empty before they parse.
            /// </summary>
            public static string GetDateTimeFromReg(string path, string date, string time)
            {
                string dt = string.Empty;

                string d = RegeditTools.GetString(path, date);
                string t = RegeditTools.GetString(path, time);
                if (d != string.Empty && t != string.Empty)
                {
                    dt = d + " " + t;
                }

                return dt;
            }
        }
    }
}
