/*
 * Maps the per-user VisualFXSetting registry value to VisualEffectsState: 0 to 3 give the four
 * named settings, and a missing or other value gives Unknown.
 */
using SoldaZa.Utils;

namespace SoldaZa.User
{
    public class VisualEffects
    {
        private static readonly string VisualEffectsStateRegPath = @"\HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects";
        private static readonly string VisualEffectsStateRegKey = "VisualFXSetting";

        #region 类方法
        [Logging]
        public static VisualEffectsState GetVisualEffectsState()
        {
            VisualEffectsState state = VisualEffectsState.Unknown;

            // No try block surrounds this read, so an exception from RegeditTools reaches the
            // caller instead of becoming Unknown.
            var visualEffState = RegeditTools.GetInt(VisualEffectsStateRegPath, VisualEffectsStateRegKey);
            switch (visualEffState)
            {
                case 0:
                    state = VisualEffectsState.Auto;
                    break;
                case 1:
                    state = VisualEffectsState.BestAppearance;
                    break;
                case 2:
                    state = VisualEffectsState.BestPerformance;
                    break;
                case 3:
                    state = VisualEffectsState.Custom;
                    break;
                default:
                    state = VisualEffectsState.Unknown;
                    break;
            }
            return state;
        }

        #endregion

        public enum VisualEffectsState
        {
            Auto = 0,
            BestAppearance = 1,
            BestPerformance = 2,
            Custom = 3,
            /// <summary>
            /// Unknown is -1, so it never coincides with a stored setting in 0–3.
            /// </summary>
            Unknown = -1
        }
    }
}
