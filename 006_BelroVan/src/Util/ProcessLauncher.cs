using System.Diagnostics;

namespace BelroVan.Util
{
    public static class ProcessLauncher
    {
        /// <summary>
        /// Starts the program for the user of the given session and gives its process id. Here the
        /// program is started in the caller's own session.
        /// </summary>
        public static bool LaunchProcessInUserSession(uint sessionId, string path, string cmdLine, bool showWindow, out int processId)
        {
            processId = -1;
            var startInfo = new ProcessStartInfo(path, cmdLine)
            {
                UseShellExecute = false,
                CreateNoWindow = !showWindow,
            };
            using (var process = Process.Start(startInfo))
            {
                if (process == null)
                {
                    return false;
                }
                processId = process.Id;
            }
            return true;
        }
    }
}
