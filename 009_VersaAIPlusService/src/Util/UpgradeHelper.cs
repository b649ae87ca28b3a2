/*
 * Starts VersaAIPlusLibraryChecker.exe from the library install folder through ProcessLauncher,
 * with no window and no arguments. It logs the outcome and the process id, and turns any exception
 * into false, so the caller only sees success or failure.
 */
using System;
using System.IO;
using BelroVan.Defines;
using BelroVan.Util;
using VersaAIPlusLog;

namespace VersaAIPlusService.Util
{
    public static class UpgradeHelper
    {
        /// <summary>
        /// Starts the library checker in the console user's session.
        /// </summary>
        public static bool LaunchLibraryChecker()
        {
            try
            {
                var path = Path.Combine(AppInfo.LibraryInstallPath, "VersaAIPlusLibraryChecker.exe");
                var result = ProcessLauncher.LaunchProcessInUserSession(SessionHelper.GetActiveConsoleSessionId(), path, "", false, out int processId);
                // processId stays -1 when the launch fails.
                Logger.Log(Logger.LogSeverity.Debug, $"launch library checker:{result}, process id:{processId}");
                return result;
            }
            catch (Exception e)
            {
                Logger.Log(e, "Launch library checker failed");
                return false;
            }
        }
    }
}
