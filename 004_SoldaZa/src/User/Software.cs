/*
 * Lists installed programs by reading the Uninstall registry keys: machine-wide under
 * HKEY_LOCAL_MACHINE and per-user under HKEY_CURRENT_USER. The public methods delegate to
 * SoftwareInfoCollector and fall back to an empty list if it throws. The collector opens each
 * Uninstall key, ParseRegistryKey walks its subkeys, and ParseSoftwareInfo turns each subkey into
 * an InstalledSoftwareInfo, dropping entries without a display name. Machine results are sorted by
 * architecture label and then by name, and user results by name only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoldaZa.Utils;

using Microsoft.Win32;

namespace SoldaZa.User
{
    public class Software
    {
        /// <summary>
        /// 取得機器上安裝的軟體資訊清單
        /// </summary>
        /// <param name="include32BitOn64BitSystem">指示是否在64位元系統上包含32位元軟體</param>
        /// <returns>已安裝軟體資訊清單</returns>
        [LoggingAttribute]
        public static List<InstalledSoftwareInfo> GetMachineInstalledSoftware(bool include32BitOn64BitSystem = true)
        {
            var installedSoftwares = new List<InstalledSoftwareInfo>();
            try
            {
                // The collector catches its own errors and always returns a list, so this catch is
                // a second guard and the result is never null.
                installedSoftwares = SoftwareInfoCollector.GetMachineInstalledSoftware(include32BitOn64BitSystem);
            }
            catch (Exception) { }

            return installedSoftwares;
        }

        /// <summary>
        /// 取得目前使用者安裝的軟體清單
        /// </summary>
        /// <returns>使用者已安裝軟體資訊清單</returns>
        [LoggingAttribute]
        public static List<InstalledSoftwareInfo> GetUserInstalledSoftware()
        {
            var installedSoftwares = new List<InstalledSoftwareInfo>();
            try
            {
                installedSoftwares = SoftwareInfoCollector.GetUserInstalledSoftware();
            }
            catch (Exception) { }

            return installedSoftwares;
        }

        /// <summary>
        /// 已安裝軟體資訊
        /// </summary>
        public class InstalledSoftwareInfo
        {
            /// <summary>
            /// 軟體名稱
            /// </summary>
            public string Name { get; internal set; }

            /// <summary>
            /// 軟體版本
            /// </summary>
            public string Version { get; internal set; }

            /// <summary>
            /// 軟體發行商
            /// </summary>
            public string Publisher { get; internal set; }

            /// <summary>
            /// 安裝日期
            /// </summary>
            public DateTime? InstallDate { get; internal set; }

            /// <summary>
            /// 安裝路徑
            /// </summary>
            public string InstallLocation { get; internal set; }

            /// <summary>
            /// 架構類別
            /// </summary>
            public string Architecture { get; internal set; }

            /// <summary>
            /// 解除安裝指令
            /// </summary>
            public string UninstallString { get; internal set; }

            /// <summary>
            /// 顯示圖示
            /// </summary>
            public string DisplayIcon { get; internal set; }

            /// <summary>
            /// 對應的登錄檔鍵名稱
            /// </summary>
            public string RegistryKey { get; internal set; }
        }

        #region Software Info Collector Class

        /// <summary>
        /// Holds no state, and each call reopens the registry, so results reflect the registry at
        /// the moment of the call.
        /// </summary>
        internal static class SoftwareInfoCollector
        {
            /// <summary>
            /// 取得機器上安裝的軟體資訊清單
            /// </summary>
            /// <param name="include32BitOn64BitSystem">指示是否在64位元系統上包含32位元軟體</param>
            /// <returns>已安裝軟體資訊清單</returns>
            internal static List<InstalledSoftwareInfo> GetMachineInstalledSoftware(bool include32BitOn64BitSystem = true)
            {
                // Results from every path are appended to one list before sorting. Entries are not
                // merged, so a program registered under both paths appears once per path.
                var installedSoftwares = new List<InstalledSoftwareInfo>();

                // 要檢查的登錄檔路徑
                var registryPaths = new List<string>
                {
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
                };

                // 在64位元作業系統上，同時檢查32位元應用程式的登錄檔路徑
                if (Environment.Is64BitOperatingSystem && include32BitOn64BitSystem)
                {
                    // On a 64-bit OS, 32-bit installers register under WOW6432Node, so this path
                    // is added unless the caller passes false. On a 32-bit OS only the first path
                    // is read.
                    registryPaths.Add(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
                }

                // An exception stops the loop, but items already added are kept and still sorted.
                // Because "x64" sorts before "x86", 64-bit entries come first.
                try
                {
                    foreach (var registryPath in registryPaths)
                    {
                        // OpenSubKey returns null for a path that does not exist, and that path is
                        // skipped. The using block closes each key before the next path is opened.
                        using (var baseKey = Registry.LocalMachine.OpenSubKey(registryPath))
                        {
                            if (baseKey != null)
                            {
                                // The architecture label comes from the path and the OS: entries
                                // under the first path are x64 on a 64-bit OS, x86 on a 32-bit one.
                                var softwareInfos = ParseRegistryKey(
                                    baseKey,
                                    "Machine",
                                    registryPath.Contains("WOW6432Node") || !Environment.Is64BitOperatingSystem ? "x86" : "x64");

                                installedSoftwares.AddRange(softwareInfos);
                            }
                        }
                    }
                }
                catch
                {
                    // 忽略任何例外，返回已收集到的資料
                }

                // 按架構與軟體名稱排序
                return installedSoftwares
                    .OrderBy(s => s.Architecture)
                    .ThenBy(s => s.Name)
                    .ToList();
            }

            /// <summary>
            /// 取得目前使用者安裝的軟體清單
            /// </summary>
            /// <returns>使用者已安裝軟體資訊清單</returns>
            internal static List<InstalledSoftwareInfo> GetUserInstalledSoftware()
            {
                // A missing key or any exception gives an empty list. Every entry found here is
                // labelled with scope "User" and architecture "N/A".
                try
                {
                    // 檢查目前使用者的登錄檔
                    using (var baseKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                    {
                        if (baseKey != null)
                        {
                            var softwareInfos = ParseRegistryKey(baseKey, "User", "N/A");

                            return softwareInfos
                                .OrderBy(s => s.Name)
                                .ToList();
                        }
                    }
                }
                catch
                {
                    // 忽略任何例外，返回空清單
                }

                return new List<InstalledSoftwareInfo>();
            }

            /// <summary>
            /// 解析登錄檔中的軟體資訊
            /// </summary>
            /// <param name="key">登錄檔金鑰</param>
            /// <param name="scope">範圍 (Machine/User)</param>
            /// <param name="architecture">架構 (x64/x86/N/A)</param>
            /// <returns>軟體資訊清單</returns>
            private static List<InstalledSoftwareInfo> ParseRegistryKey(RegistryKey key, string scope, string architecture)
            {
                var result = new List<InstalledSoftwareInfo>();

                try
                {
                    // 取得所有子金鍵名稱（每個代表一個已安裝的軟體）
                    var subKeyNames = key.GetSubKeyNames();

                    // Each subkey is parsed inside its own try, so one unreadable entry is skipped
                    // without losing the others. The outer catch covers GetSubKeyNames failing, in
                    // which case the result is empty.
                    foreach (var subKeyName in subKeyNames)
                    {
                        try
                        {
                            using (var subKey = key.OpenSubKey(subKeyName))
                            {
                                // OpenSubKey returns null if the subkey disappeared after
                                // enumeration; ParseSoftwareInfo then returns null and the entry
                                // is skipped. Entries whose DisplayName is missing or only
                                // whitespace are also dropped.
                                var softwareInfo = ParseSoftwareInfo(subKey, scope, architecture, subKeyName);
                                if (softwareInfo != null && !string.IsNullOrWhiteSpace(softwareInfo.Name))
                                {
                                    result.Add(softwareInfo);
                                }
                            }
                        }
                        catch
                        {
                            // 忽略單一軟體解析失敗
                            continue;
                        }
                    }
                }
                catch
                {
                    // 忽略整體解析失敗
                }

                return result;
            }

            /// <summary>
            /// 解析單一軟體的詳細資訊
            /// </summary>
            /// <param name="key">軟體登錄檔金鑰</param>
            /// <param name="scope">範圍</param>
            /// <param name="architecture">架構</param>
            /// <param name="registryKeyName">登錄檔鍵名稱</param>
            /// <returns>軟體詳細資訊</returns>
            private static InstalledSoftwareInfo ParseSoftwareInfo(RegistryKey key, string scope, string architecture, string registryKeyName)
            {
                if (key == null)
                {
                    return null;
                }

                // Each value is converted with ToString and trimmed. A missing value stays null
                // rather than becoming an empty string, and a numeric value becomes its decimal
                // text.
                var softwareInfo = new InstalledSoftwareInfo
                {
                    Name = key.GetValue("DisplayName")?.ToString()?.Trim(),
                    Version = key.GetValue("DisplayVersion")?.ToString()?.Trim(),
                    Publisher = key.GetValue("Publisher")?.ToString()?.Trim(),
                    InstallLocation = key.GetValue("InstallLocation")?.ToString()?.Trim(),
                    UninstallString = key.GetValue("UninstallString")?.ToString()?.Trim(),
                    DisplayIcon = key.GetValue("DisplayIcon")?.ToString()?.Trim(),
                    Architecture = architecture,
                    RegistryKey = registryKeyName
                };

                // 解析安裝日期
                var installDateString = key.GetValue("InstallDate")?.ToString();
                // The stored date must be exactly eight digits in year-month-day order, parsed
                // under the invariant culture. Any other form, or a missing value, leaves
                // InstallDate null while the rest of the entry is kept.
                if (!string.IsNullOrEmpty(installDateString))
                {
                    if (DateTime.TryParseExact(installDateString, "yyyyMMdd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime installDate))
                    {
                        softwareInfo.InstallDate = installDate;
                    }
                }

                return softwareInfo;
            }
        }

        #endregion
    }
}
