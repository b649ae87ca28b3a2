/*
 * Kills the direct children of a process whose image name matches, finding them through a WMI
 * Win32_Process query on the parent id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace VersaAIPlusBackground.Utils
{
    public static class ProcessUtil
    {
        /// <summary>
        /// Ends the processes of that name (with or without ".exe") that the given process
        /// started.
        /// </summary>
        public static void CloseChildProcess(int parentProcessId, string childProcessName)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT ProcessId, Name FROM Win32_Process WHERE ParentProcessId = {parentProcessId}"))
            {
                foreach (var child in searcher.Get())
                {
                    var name = (string)child["Name"];
                    // Both names lose their extension and compare case-insensitively, so
                    // "Helper.EXE" matches "helper" or "helper.exe"; grandchildren are not found.
                    if (string.Equals(Path.GetFileNameWithoutExtension(name), Path.GetFileNameWithoutExtension(childProcessName), StringComparison.OrdinalIgnoreCase))
                    {
                        // If the child has exited since the query, GetProcessById throws
                        // ArgumentException.
                        using (var process = Process.GetProcessById(Convert.ToInt32(child["ProcessId"])))
                        {
                            process.Kill();
                        }
                    }
                }
            }
        }
    }
}
