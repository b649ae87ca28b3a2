/*
 * Starts the background process: it configures the log file, ensures only one instance runs, and
 * then, once the WPF application starts, initializes the app service channel, adds it to the IPC
 * broker, initializes the request brokers and finally starts the device-info monitor. A second
 * launch logs and exits, and the running instance logs the arguments passed to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BelroVan.IPC;
using BelroVan.Util;
using Microsoft.Shell;
using VersaAIPlusBackground.Core;
using VersaAIPlusBackground.Core.IPC.AppService;
using VersaAIPlusLog;

namespace VersaAIPlusBackground
{
    /// <summary>
    /// The store app's full-trust helper: no window; it joins the app service channel to the IPC
    /// broker and answers the store app's requests until the channel closes.
    /// </summary>
    public class App : Application, ISingleInstanceApp
    {
        private const string Unique = "{6F0C2A8E-5B1D-4C3E-9A7F-2D8E4B6C1A90}";

        [STAThread]
        public static void Main()
        {
            // Set up first so the single-instance check below can already log; with FileNameEnding
            // null the file is VersaAIPlusBackground.log, rolled over past 5120 KB.
            Logger.Setup(new Logger.Configuration
            {
                LogIdentifier = "VersaAIPlusBackground",
                FileNameEnding = null,
                FileSizeRollOverKb = 5 * 1024,
                ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALTETIX\\AICM")
            });
            var app = new App();
            if (!SingleInstance.Initialize(Unique, app.SignalExternalCommandLineArgs))
            {
                Logger.Log(Logger.LogSeverity.Info, "already had one instance running, current exit");
                return;
            }
            app.Run();
        }

        /// <summary>
        /// async void: the awaits resume on the UI dispatcher, and an exception from them is raised
        /// there instead of reaching Run's caller.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.Log(Logger.LogSeverity.Info, "VersaAIPlusBackground begin");

            await AppServiceChannel.Instance.InitializeAsync();
            IPCBroker.Instance.AddChannel(AppServiceChannel.Instance);

            AppInfoBroker.Instance.Initialize();
            DeviceInfoBroker.Instance.Initialize();
            InputSimulator.Instance.Initialize();
            LibraryInstallBroker.Instance.Initialize();
            OpenLocalFile.Instance.Initialize();
            ProcessBroker.Instance.Initialize();

            await DeviceInfoBroker.Instance.StartDeviceInfoMonitor();
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            Logger.Log(Logger.LogSeverity.Info, "second instance started: " + string.Join(" ", args));
            return true;
        }
    }
}
