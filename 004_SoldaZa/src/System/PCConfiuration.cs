/*
 * Gathers identification data for the running PC: chassis category, system model, computer name,
 * OS version strings and last boot time. Each public method carries the Logging attribute and
 * delegates to a private Machine_ counterpart. That counterpart does the work through WMI classes,
 * Environment, or the HKLM CurrentVersion registry key. The calls share no state; each opens and
 * disposes its own WMI or registry handles, so they can be called in any order.
 */
using System;
using System.Management;
using Microsoft.Win32;

namespace SoldaZa.System
{
    public class PCConfiuration
    {
        [Utils.Logging]
        public static MachineType GetMachineType()
        {
            return Machine_GetMachineType();
        }
        
        private static MachineType Machine_GetMachineType()
        {
            using var wmiMachineType = new ManagementClass(@"Win32_SystemEnclosure");
            using var enclosures = wmiMachineType.GetInstances();
            foreach (var instance in enclosures)
            {
                // Only the first chassis type of the first enclosure instance decides the result,
                // because every path through the inner loop returns.
                var chassisTypes = instance["ChassisTypes"] as ushort[];
                foreach (var type in chassisTypes)
                {
                    if (type == 0x0A)
                    {
                        return MachineType.Notebook;
                    }
                    // Desktop, low-profile desktop, pizza box, mini tower and tower.
                    if (type >= 0x03 && type <= 0x07)
                    {
                        return MachineType.Desktop;
                    }
                    if (type == 0x0D)
                    {
                        return MachineType.AllInOne;
                    }
                    // A mini PC chassis is reported as Desktop; the MiniPC enum value is not
                    // returned here.
                    if (type == 0x23)
                    {
                        return MachineType.Desktop;
                    }
                    // Codes 1 and 2 cast directly onto MachineType.Other and MachineType.Unknown,
                    // because the enum values match the codes.
                    if (type == 0x01 || type == 0x02)
                    {
                        return (MachineType)type;
                    }
                    // Any other first chassis type is reported as Notebook.
                    return MachineType.Notebook;
                }
            }
            // Reached only when there are no enclosure instances or the first one has an empty
            // ChassisTypes array.
            return MachineType.Unknown;
        }

        [Utils.Logging]
        public static string GetSystemModel()
        {
            return Machine_GetSystemModel();
        }

        private static string Machine_GetSystemModel()
        {
            var model = "Unknown";
            using var mo = new ManagementClass(@"Win32_ComputerSystem");
            using var systems = mo.GetInstances();
            foreach (var instance in systems)
            {
                foreach (var property in instance.Properties)
                {
                    if (property.Name == "Model")
                    {
                        // The Model of the first system instance wins; "Unknown" remains only when
                        // no instance exposes a Model property.
                        model = (string)property.Value;
                        return model;
                    }
                }
            }
            return model;
        }

        [Utils.Logging]
        public static string GetPcName()
        {
            return Machine_GetPcName();
        }

        private static string Machine_GetPcName()
        {
            var machineName = Environment.MachineName;
            return machineName ?? string.Empty;
        }

        [Utils.Logging]
        public static string GetOsVersion()
        {
            return Machine_GetOsVersion();
        }

        private static string Machine_GetOsVersion()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // The registry major version is replaced by "11" based on the build number. For
            // example, a CurrentBuildNumber of "22631" parses to 22631, which is at least 22000,
            // giving "11", while 19045 keeps the registry value. If parsing fails, a stays 0 and
            // the registry value is kept.
            string versionNumber = key.GetValue("CurrentMajorVersionNumber")?.ToString();
            var build = key.GetValue("CurrentBuildNumber").ToString();
            Int32.TryParse(build, out int a);
            if (a >= 22000)
            {
                versionNumber = "11";
            }

            string buildNumber = key.GetValue("CurrentBuild").ToString();
            string revision = key.GetValue("UBR")?.ToString();
            key.Close();
            // For example, major 10, CurrentBuild 19045 and UBR 4529 produce "Windows 10
            // 19045.4529"; a missing UBR leaves the string ending in a dot.
            return "Windows " + versionNumber + " " + buildNumber + "." + revision;
        }

        /// <summary>
        /// OS表示バージョンのみを返します（Win11: 21H2/22H3/23H2/24H2など、Win10: 21H2など）
        /// キーが存在しない場合は空文字を返します。
        /// </summary>
        [Utils.Logging]
        public static string GetWindowsDisplayVersion()
        {
            return Machine_GetWindowsDisplayVersion();
        }

        private static string Machine_GetWindowsDisplayVersion()
        {
            const string baseKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            using (var key = Registry.LocalMachine.OpenSubKey(baseKey))
            {
                // A missing key gives an empty string instead of an exception, matching the
                // documented contract.
                if (key == null) return string.Empty;
                var value = key.GetValue("DisplayVersion");
                return value as string ?? string.Empty;
            }
        }

        [Utils.Logging]
        public static DateTime GetLastBootUpTimeUtc()
        {
            return Machine_GetLastBootUpTimeUtc();
        }

        private static DateTime Machine_GetLastBootUpTimeUtc()
        {
            // DateTime.MinValue is returned when the query yields no rows.
            var utc = DateTime.MinValue;
            using (var searcher = new ManagementObjectSearcher("SELECT LastBootUpTime FROM Win32_OperatingSystem"))
            using (var collection = searcher.Get())
            {
                foreach (var obj in collection)
                {
                    var mo = (ManagementObject)obj;
                    // WMIの時刻はローカルタイム（DMTF形式）のため変換
                    utc = ManagementDateTimeConverter.ToDateTime(mo["LastBootUpTime"].ToString());
                    // UTCに変換
                    utc = utc.ToUniversalTime();
                    // Only the first operating-system instance is used.
                    break;
                }
            }
            return utc;
        }

        /// <summary>
        /// マシンタイプ定義
        /// </summary>
        /// <remarks>Win32_SystemEnclosureのChassisTypesに対応</remarks>
        public enum MachineType
        {
            /// <summary>
            /// Values follow the Win32_SystemEnclosure ChassisTypes codes, which lets
            /// GetMachineType cast codes 1 and 2 directly into this enum.
            /// </summary>
            Other = 0x01,
            Unknown = 0x02,
            Desktop = 0x03,
            Notebook = 0x0A,
            AllInOne = 0x0D,
            MiniPC = 0x23
        }
    }

}
