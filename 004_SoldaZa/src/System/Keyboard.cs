/*
 * Checks for a keyboard through WMI and reads or writes the i8042prt registry override that
 * selects a 101-key or 106-key keyboard identifier. Each public method logs entry and exit around
 * a private Execute counterpart. The Execute methods catch every exception and report it as false,
 * so a false result cannot tell a failure from a negative answer. All registry values live under
 * the one path in KeyboardLayoutRegPath.
 */
using System;
using System.Management;

using SoldaZa.Utils;

namespace SoldaZa.System
{
    /// <summary>
    /// クラスの文字を入力するキーボードの取得
    /// </summary>
    public class Keyboard
    {
        /// <summary>
        /// 文字を入力するキーボードがあるかどうかの状態を取得するメソッド。
        /// </summary>
        /// <returns>取得結果</returns>
        [Logging]
        public static bool HasKeyboardDevice()
        {
            var log = new LoggingAttribute();
            log.OnEntry();

            var value = ExecuteHasKeyboardDevice();

            log.OnExit(value);

            return value;
        }

        /// <summary>
        /// ENキーボードaかどうかのメソッド。
        /// </summary>
        /// <returns>取得結果</returns>
        [Logging]
        public static bool IsENLayout()
        {
            var log = new LoggingAttribute();
            log.OnEntry();

            var value = ExecuteIsENLayout();

            log.OnExit(value);

            return value;
        }

        /// <summary>
        /// レジストリを変更して日本語キーボードへの変更メソッド。
        /// </summary>
        /// <returns>取得結果</returns>
        [Logging]
        public static bool SetJapanLayout()
        {
            var log = new LoggingAttribute();
            log.OnEntry();

            var value = ExecuteSetJapanLayout();

            log.OnExit(value);

            return value;
        }

        /// <summary>
        /// Shared by the read in ExecuteIsENLayout and the three writes in ExecuteSetJapanLayout;
        /// the string includes the hive name and a leading backslash.
        /// </summary>
        private static readonly string KeyboardLayoutRegPath = "\\HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\i8042prt\\Parameters";
        private static readonly string OverrideKeyboardIdentifierRegKey = "OverrideKeyboardIdentifier";
        private static readonly string LayerDriverJPNRegkey = "LayerDriver JPN";
        private static readonly string OverrideKeyboardSubTypeRegKey = "OverrideKeyboardSubtype";

        /// <summary>
        /// True only when the Win32_Keyboard query returns at least one instance; a WMI error
        /// leaves the result false.
        /// </summary>
        private static bool ExecuteHasKeyboardDevice()
        {
            bool result = false;

            try
            {
                const string sql = "Select Name from Win32_Keyboard";

                using (var keyboardSearcher = new ManagementObjectSearcher(sql))
                {
                    // Get runs the query; only the instance count matters, not the Name values
                    // selected.
                    if (keyboardSearcher.Get().Count > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        private static bool ExecuteIsENLayout()
        {
            const string ENType = "PCAT_101KEY";

            bool result = false;

            try
            {
                var overrideKeyboardIdentifierRegKey = RegeditTools.GetString(KeyboardLayoutRegPath, OverrideKeyboardIdentifierRegKey);

                // Exact, case-sensitive string match; any other value, including null, gives
                // false.
                if (overrideKeyboardIdentifierRegKey == ENType)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Writes identifier, layer driver and subtype in that order. If a later write throws, the
        /// earlier values stay written and the method returns false.
        /// </summary>
        private static bool ExecuteSetJapanLayout()
        {
            const string JPNType = "PCAT_106KEY";
            const string LayerDriverJPN = "kbd106.dll";
            const int OverrideKeyboardSubType = 2;

            try
            {
                RegeditTools.Set(KeyboardLayoutRegPath, OverrideKeyboardIdentifierRegKey, JPNType);
                RegeditTools.Set(KeyboardLayoutRegPath, LayerDriverJPNRegkey, LayerDriverJPN);
                // The subtype is passed as the int 2, while the other two values are strings.
                RegeditTools.Set(KeyboardLayoutRegPath, OverrideKeyboardSubTypeRegKey, OverrideKeyboardSubType);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
