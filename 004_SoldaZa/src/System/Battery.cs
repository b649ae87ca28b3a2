/*
 * Exposes the battery count and peak-shift status as static methods that pass straight through to
 * BatteryTools.System, each marked with Logging.
 */
using SoldaZa.Utils;

namespace SoldaZa.System
{
    public class Battery
    {
        #region 类方法

        [Logging]
        public static int GetBatteryCount()
        {
            return BatteryTools.System.GetBatteryCount();
        }

        [Logging]
        public static bool IsPeakShiftActive()
        {
            return BatteryTools.System.IsPeakShiftActive();
        }

        #endregion
    }
}
