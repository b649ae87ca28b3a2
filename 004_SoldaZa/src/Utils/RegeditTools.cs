/*
 * Reads and writes registry values through backslash-separated paths whose second segment names
 * the hive. The public static methods in RegeditTools wrap private readers that report failure in
 * different ways: null, -1 with a state, an empty string, the caller's default, or a status
 * string. Every one of them resolves its key through RegeditBase.GetResKey. That method walks the
 * path one subkey at a time and, for writes, creates missing subkeys on the way.
 */
using Microsoft.Win32;
using System;

namespace SoldaZa.Utils
{
    internal class RegeditTools : RegeditBase
    {

        /// <summary>
        /// Result of QueryIntegerWithState. Unknown stays in place when an exception is swallowed,
        /// for example when opening the key fails or the value's text is not an integer.
        /// </summary>
        public enum RegistryState
        {
            OK = 0,
            PathNotExist = 1,
            KeyNotExist = 2,
            Unknown = 4
        }

        [Logging]
        static public int? GetInt(string regPath, string key)
        {
            return QueryInteger(regPath, key);
        }

        [Logging]
        static public (int, RegistryState) GetIntWithState(string regPath, string key)
        {
            return QueryIntegerWithState(regPath, key);
        }

        [Logging]
        static public string GetString(string regPath, string key)
        {
            return QueryString(regPath, key);
        }

        [Logging]
        static public int GetIntWithDefineValue(string regPath, string key, int defineValues)
        {

            return GetIntValue(regPath, key, defineValues);
        }

        [Logging]
        static public (string, object) GetObject(string regPath, string key)
        {
            return GetObjectValue(regPath, key);
        }

        [Logging]
        static public void Set(string regPath, string key, int value)
        {
            SetIntValue(regPath, key, value);
        }

        [Logging]
        static public void Set(string regPath, string key, string value)
        {
            SetStringValue(regPath, key, value);
        }

        [Logging]
        static public int Get(string regPath, string key)
        {
            
            // Resolves to the two-argument private GetIntValue, so this getter can write -1 into
            // the registry.
            return GetIntValue(regPath, key);
        }

        /// <summary>
        /// Any value whose ToString text parses as an int is accepted, so a DWORD 5 and a string
        /// "5" both give 5. A missing path or value gives null, and so does text such as "abc",
        /// because the parse exception is swallowed.
        /// </summary>
        static private int? QueryInteger(string regPath, string key)
        {
            int? retVal = null;
            try
            {
                using (RegistryKey rkey = GetResKey(regPath, false))
                {
                    if (rkey != null)
                    {
                        var value = rkey.GetValue(key);
                        if (value != null)
                        {
                            retVal = int.Parse(value.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }
        /// <summary>
        /// The state separates a missing path from a missing value. An exception while opening or
        /// parsing returns -1 with Unknown.
        /// </summary>
        static private (int, RegistryState) QueryIntegerWithState(string regPath, string key)
        {
            int retVal = -1;
            RegistryState status = RegistryState.Unknown;
            try
            {
                using (RegistryKey rkey = GetResKey(regPath, false))
                {
                    if (rkey == null)
                    {
                        status = RegistryState.PathNotExist;
                    }
                    else
                    {
                        var value = rkey.GetValue(key);
                        if (value == null)
                        {
                            status = RegistryState.KeyNotExist;
                        }
                        else
                        {
                            retVal = int.Parse(value.ToString());
                            status = RegistryState.OK;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return (retVal, status);
        }
        /// <summary>
        /// Gives an empty string for a missing path, a missing value or an exception, so an empty
        /// stored string looks the same as a failure. Only the two missing cases are logged.
        /// </summary>
        static private string QueryString(string regPath, string key)
        {
            string retVal = string.Empty;
            RegistryState status = RegistryState.Unknown;
            try
            {
                using (RegistryKey rkey = GetResKey(regPath, false))
                {
                    if (rkey == null)
                    {
                        status = RegistryState.PathNotExist;
                        LogManager.LogWithInfo($"{status}");
                    }
                    else if (rkey.GetValue(key) == null)
                    {
                        status = RegistryState.KeyNotExist;
                        LogManager.LogWithInfo($"{status}");
                    }
                    else
                    {
                        retVal = rkey.GetValue(key).ToString();
                        status = RegistryState.OK;
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }
        /// <summary>
        /// Unboxes the value directly, so only a DWORD value is read. A missing value (unboxing
        /// null) or a value of another kind throws before the assignment, and the caller's default
        /// comes back unchanged. Example: a string value "5" with default 3 returns 3.
        /// </summary>
        static private int GetIntValue(in string regPath, in string key, int defineValues)
        {
            try
            {
                using (RegistryKey resKey = GetResKey(regPath))
                {
                    if (resKey == null)
                    {
                        return defineValues;
                    }
                    defineValues = (int)resKey.GetValue(key);
                }
            }
            catch (Exception)
            {
            }
            return defineValues;
        }
        /// <summary>
        /// Status is "WrongPath" or "WrongKey" for the missing cases and "Success" with the raw
        /// value. It stays "Error" when an exception is caught. The status comes first in the
        /// tuple.
        /// </summary>
        static private (string, object) GetObjectValue(string regPath, string key)
        {
            object retVal = null;
            string status = "Error";
            try
            {
                using (RegistryKey rkey = GetResKey(regPath, false))
                {
                    if (rkey == null)
                    {
                        status = "WrongPath";
                    }
                    else if (rkey.GetValue(key) == null)
                    {
                        status = "WrongKey";
                    }
                    else
                    {
                        retVal = rkey.GetValue(key);
                        status = "Success";
                    }
                }
            }
            catch (Exception)
            {
            }
            return (status, retVal);
        }
        /// <summary>
        /// Passing create opens every level writable and creates missing subkeys. Exceptions such
        /// as access denied are not caught and reach the caller. An int is stored as a DWORD, and
        /// SetStringValue below stores a string value the same way.
        /// </summary>
        static private void SetIntValue(string regPath, string key, int value)
        {
            using (RegistryKey resKey = GetResKey(regPath, true))
            {
                resKey.SetValue(key, value);
            }
        }
        static private void SetStringValue(string regPath, string key, string value)
        {
            using (RegistryKey resKey = GetResKey(regPath, true))
            {
                resKey.SetValue(key, value);
            }
        }
        /// <summary>
        /// Returns the stored DWORD or -1. When the path exists but the value is missing, unboxing
        /// null throws, so that case also lands in the catch and gets -1 written back through the
        /// public Set.
        /// </summary>
        static private int GetIntValue(string regPath, string key)
        {
            bool isNeedCreate = false;
            int value = -1;
            try
            {
                using (RegistryKey rkey = GetResKey(regPath, false))
                {
                    if (rkey == null)
                    {
                        isNeedCreate = true;
                    }
                    else
                    {
                        value = (int)rkey.GetValue(key);
                    }

                }
            }
            catch (Exception)
            {
                isNeedCreate = true;
            }
            finally
            {
                // Any failure, including a missing path, writes -1 under the key. This also
                // replaces an existing value that is not an int. A failed write is dropped, so
                // the reader does not throw.
                if (isNeedCreate == true)
                {
                    try
                    {
                        Set(regPath, key, value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return value;
        }
    }

    /// <summary>
    /// Turns path strings into open RegistryKey objects for RegeditTools.
    /// </summary>
    internal class RegeditBase
    {

        /// <summary>
        /// The first segment is ignored, the second picks the hive and the rest are opened in
        /// order. Example: "X\HKEY_LOCAL_MACHINE\Software\App" has four segments, which give hive
        /// LocalMachine, then Software, then App, and the App key is returned. Two segments return
        /// the hive itself. With create false, a missing level returns null.
        /// </summary>
        protected static RegistryKey GetResKey(string Path, bool create = false)
        {
            string[] paths = Path.Split('\\');
            int cnt = paths.Length;
            if (cnt == 2)
            {
                return GetRoot(paths[1]);
            }

            if (cnt > 2)
            {
                RegistryKey key = GetRoot(paths[1]);
                for (int i = 2; i < cnt; i++)
                {
                    RegistryKey nKey = GetSubKey(key, paths[i], create);
                    // An intermediate key is closed once its subkey is open; the hive root stays.
                    if (i > 2)
                    {
                        key.Dispose();
                    }
                    if (nKey == null)
                    {
                        return null;
                    }
                    key = nKey;
                }
                return key;

            }
            // A path with no backslash ends here and opens a subkey of HKEY_CURRENT_USER, which is
            // null when that subkey does not exist.
            return Registry.CurrentUser.OpenSubKey("null");
        }

        /// <summary>
        /// Create doubles as the writable flag of OpenSubKey. A missing subkey is created only when
        /// create is true.
        /// </summary>
        protected static RegistryKey GetSubKey(RegistryKey Rekey, string Path, bool create = false)
        {
            RegistryKey Mrekey = Rekey.OpenSubKey(Path, create);
            if (create == true && Mrekey == null)
            {
                Mrekey = Rekey.CreateSubKey(Path);
            }
            return Mrekey;
        }

        /// <summary>
        /// Matches full hive names exactly and case-sensitively. Any other text, including short
        /// forms such as HKLM, falls back to CurrentUser.
        /// </summary>
        protected static RegistryKey GetRoot(string Root)
        {
            switch (Root)
            {
                case "HKEY_CLASSES_ROOT":
                    {
                        return Registry.ClassesRoot;
                    }
                case "HKEY_CURRENT_USER":
                    {
                        return Registry.CurrentUser;
                    }
                case "HKEY_LOCAL_MACHINE":
                    {
                        return Registry.LocalMachine;
                    }
                case "HKEY_USERS":
                    {
                        return Registry.Users;
                    }
                case "HKEY_CURRENT_CONFIG":
                    {
                        return Registry.CurrentConfig;
                    }
                default:
                    {
                        return Registry.CurrentUser;
                    }
            }
        }
    }
}
