/*
 * Checks for and ends running processes by name through Process.GetProcessesByName; KillProcess
 * ends every process that matches, not just one, and disposes each Process it got.
 */
using System.Diagnostics;

namespace BelroVan.Util
{
    public static class ProcessUtils
    {
        /// <summary>
        /// The name is the process name without ".exe".
        /// </summary>
        public static bool IsProcessExistsByName(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public static void KillProcess(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                // Disposed even if Kill throws.
                using (process)
                {
                    process.Kill();
                }
            }
        }
    }
}
