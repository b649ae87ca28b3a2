using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Evritra.CertificateValidation;
using BelroVan.Common;
using BelroVan.Defines;
using BelroVan.Util;
using VersaAIPlusLog;

namespace VersaAIPlusBackground.Device
{
    public class PreinstalledAppsHelper
    {
        /// <summary>
        /// Resolved relative to the application base directory, one level up in Dependency.
        /// </summary>
        private readonly string AppNaviDBReaderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\Dependency\\AppNaviDBReader.exe");

        private PreinstalledAppsHelper() { }

        private static readonly PreinstalledAppsHelper instance = new PreinstalledAppsHelper();

        /// <summary>
        /// Single shared instance created eagerly; the private constructor prevents others.
        /// </summary>
        public static PreinstalledAppsHelper Instance => instance;

        /// <summary>
        /// 守护统一调用 AppNaviDBReader接口获取设备预装应用
        /// </summary>
        private void RunAppNaviDBReader()
        {
            TrustStatus fileStatus = FileValidator.GetTrustStatus(AppNaviDBReaderPath);
            // The tool runs only when its signature is Trusted; any other status skips it and
            // leaves the file missing.
            if (fileStatus == TrustStatus.Trusted)
            {
                using (Process exportAppNaviProcess = new Process())
                {
                    exportAppNaviProcess.StartInfo = new ProcessStartInfo
                    {
                        FileName = AppNaviDBReaderPath,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true
                    };
                    exportAppNaviProcess.Start();
                    // The redirected output is drained, so a tool that writes much is not blocked.
                    exportAppNaviProcess.BeginOutputReadLine();
                    exportAppNaviProcess.BeginErrorReadLine();
                    // Waits with no timeout, so a tool that never exits blocks this call; the file
                    // must be complete before it is read below.
                    exportAppNaviProcess.WaitForExit();
                }
            }
        }

        /// <summary>
        ///从本地文件获取预装应用
        /// </summary>
        public InstalledApps LoadPreinstalledApps()
        {
            // Stays null when the file is missing or reading or parsing fails, so callers must
            // handle null.
            InstalledApps installedApps = null;
            if (!File.Exists(Settings.PreinstalledAppsPath))
            {
                Logger.Log(Logger.LogSeverity.Info, "PreinstalledApps file not exist, read AppNavi DB to generate it.");
                RunAppNaviDBReader();
            }

            // Checked again rather than using else, so a file the reader tool just wrote is read
            // in this same call; if the tool was untrusted or wrote nothing, null is returned.
            if (File.Exists(Settings.PreinstalledAppsPath))
            {
                Logger.Log(Logger.LogSeverity.Info, "PreinstalledApps file exist, read it.");
                try
                {
                    string appsJson = File.ReadAllText(Settings.PreinstalledAppsPath, Encoding.UTF8);
                    Logger.Log(Logger.LogSeverity.Info, appsJson);
                    installedApps = JsonConverter.FromJson<InstalledApps>(appsJson);
                }
                catch (Exception e)
                {
                    Logger.Log(e, "load installed app fail.");
                }
            }
            return installedApps;
        }
    }
}
