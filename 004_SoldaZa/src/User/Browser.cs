/*
 * Finds the default web browser's executable path in the Windows registry and derives a display
 * name from that file's version resource. It first reads the per-user http UserChoice ProgId and
 * looks up that ProgId's open command under HKEY_CLASSES_ROOT. Only when the UserChoice key or its
 * ProgId value is absent does it fall back to the http open command. Both command strings are
 * reduced to an executable path by ExtractPathFromCommand. The name lookup reuses the public path
 * method, and every failure surfaces as null.
 */
using SoldaZa.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace SoldaZa.User
{
    public class Browser
    {
        [Logging]
        public static string GetDefaultBrowserPath()
        {
            return GetDefaultBrowserPathInternal();
        }

        [Logging]
        public static string GetDefaultBrowserName()
        {
            return GetBrowserName();
        }


        /// <summary>
        /// レジストリから標準ブラウザの取得
        /// </summary>
        /// <param name="progId">レジストリから取得した値（Googlechrome等）</param>
        /// <returns></returns>
        private static string GetBrowserPathFromProgId(string progId)
        {
            try
            {
                // レジストリパスを作成
                string regPath = progId + @"\shell\open\command";

                // HKEY_CLASSES_ROOTからパスデータを取得
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regPath))
                {
                    if (key != null)
                    {
                        // Passing null reads the key's default value, which holds the command
                        // line.
                        object value = key.GetValue(null);
                        if (value != null)
                        {
                            return ExtractPathFromCommand(value.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Null covers a missing key, a missing default value and any registry exception.
            return null;
        }

        /// <summary>
        /// 文字列からブラウザのパスを抽出
        /// </summary>
        /// <param name="command">文字列</param>
        /// <returns></returns>
        private static string ExtractPathFromCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                return null;
            }

            // "C:\Program Files\...\chrome.exe" --single-argument %1
            // のような形式をパースする
            int firstQuote = command.IndexOf('"');
            // For "\"C:\\Apps\\b.exe\" --flag %1", firstQuote is 0 and secondQuote sits just after
            // b.exe, so the text between them, C:\Apps\b.exe, is returned without quotes.
            if (firstQuote >= 0)
            {
                int secondQuote = command.IndexOf('"', firstQuote + 1);
                // With only one quote secondQuote is -1, so parsing falls through to the space
                // rule and the result may keep the opening quote.
                if (secondQuote > firstQuote)
                {
                    return command.Substring(firstQuote + 1, secondQuote - firstQuote - 1);
                }
            }

            // クォートがない場合、最初のスペースまでを取得
            int spaceIndex = command.IndexOf(' ');
            // The check > 0 ignores a leading space; "C:\\b.exe %1" gives C:\b.exe.
            if (spaceIndex > 0)
            {
                return command.Substring(0, spaceIndex);
            }

            // With neither a quote nor a space after the start, the whole command is taken as the
            // path.
            return command;
        }

        /// <summary>
        /// 標準ブラウザの取得（フォールバック）
        /// </summary>
        private static string GetDefaultBrowserPathFallback()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key =
                    Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(null);
                        if (value != null)
                        {
                            return ExtractPathFromCommand(value.ToString());
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 標準ブラウザ情報の取得
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultBrowserPathInternal()
        {

            try
            {
                using (Microsoft.Win32.RegistryKey key =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("ProgId");
                        if (value != null)
                        {
                            // When a ProgId exists the fallback is not tried, so a ProgId whose
                            // command key is missing yields null.
                            return GetBrowserPathFromProgId(value.ToString());
                        }
                    }
                }

                // Reached only when the UserChoice key or its ProgId value is absent.
                return GetDefaultBrowserPathFallback();
            }
            catch (Exception)
            {
                // Covers exceptions from opening the HKEY_CURRENT_USER key.
                return null;
            }
        }

        /// <summary>
        /// 標準ブラウザのパスから製品名を取得
        /// </summary>
        /// <returns>ブラウザ名（例：Microsoft Edge）</returns>
        private static string GetBrowserName()
        {
            // Goes through the public wrapper, so it follows the same ProgId-then-fallback lookup.
            string browserPath = GetDefaultBrowserPath();
            // The existence check matters because FileVersionInfo.GetVersionInfo throws for a file
            // that does not exist.
            if (!string.IsNullOrEmpty(browserPath) && File.Exists(browserPath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(browserPath);
                // When the executable has no ProductName, the file name without its extension is
                // used, e.g. C:\Apps\b.exe gives b.
                return versionInfo.ProductName ?? Path.GetFileNameWithoutExtension(browserPath);
            }
            // Null when no path was found or the path does not point to an existing file.
            return null;
        }
    }
}
