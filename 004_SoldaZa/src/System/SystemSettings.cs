/*
 * Reads the fast startup setting as an integer from the registry through RegeditTools.GetInt and
 * maps it to FastStartupState: 0 becomes Disabled, 1 becomes Enabled, and a null read or any other
 * number becomes Unknown.
 */
using SoldaZa.Utils;

namespace SoldaZa.System
{
    public class SystemSettings
    {
        /// <summary>
        /// Disabled and Enabled carry the raw registry values 0 and 1 that the switch below
        /// matches, and -1 sits outside that range.
        /// </summary>
        public enum FastStartupState
        {
            Disabled = 0,
            Enabled = 1,
            Unknown = -1,
        }
        // Registry keys
        private static readonly string FastStartupStateRegPath = "\\HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Power";
        private static readonly string FastStartupStateRegKey = "HiberbootEnabled";

        /// <summary>
        /// 快速启动状态
        /// </summary>
        [Utils.Logging]
        public static FastStartupState GetFastStartupState()
        {
            // Starts as Unknown so that every path not matching 0 or 1 returns it; for example, a
            // stored 2 reaches the default case and still yields Unknown.
            FastStartupState fastStartupState = FastStartupState.Unknown;
            var value = RegeditTools.GetInt(FastStartupStateRegPath, FastStartupStateRegKey);
            {
                if (value != null)
                {
                    switch (value)
                    {
                        case 0:
                            fastStartupState = FastStartupState.Disabled;
                            break;
                        case 1:
                            fastStartupState = FastStartupState.Enabled;
                            break;
                        default:
                            fastStartupState = FastStartupState.Unknown;
                            break;
                    }
                }
                else fastStartupState = FastStartupState.Unknown;

            }

            return fastStartupState;

        }

    }
}
