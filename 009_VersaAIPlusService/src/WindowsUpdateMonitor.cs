/*
 * Every 60 s on the BaseMonitor thread, asks the WindowsUpdate library for the number of updates
 * not yet installed and exposes it in WindowsNotInstalledUpdates.
 */
using static VersaAIPlusLog.Logger;
using SoldaZa.System;
using MonitorLog = VersaAIPlusLog.Logger;

namespace VersaAIPlusService
{
    namespace Device
    {
        public class WindowsUpdateMonitor : BaseMonitor
        {
            /// <summary>
            /// Stays 0 until the first query completes; BaseMonitor sets IsDataReady after that
            /// query, so callers can check the flag before trusting this count.
            /// </summary>
            public int WindowsNotInstalledUpdates { get; private set; }

            private WindowsUpdateMonitor()
            {
                monitorInterval = 60000; // 60 seconds
            }

            public static WindowsUpdateMonitor Instance { get; } = new WindowsUpdateMonitor();

            public override void Start()
            {
                base.Start();
                MonitorLog.Log(LogSeverity.Info, "Monitor started.");
            }

            public override void Stop()
            {
                base.Stop();
                MonitorLog.Log(LogSeverity.Info, "Monitor stoped.");
            }

            protected override void MonitorWorker()
            {
                MonitorLog.Log(LogSeverity.Info, "Query windows update info begin");
                // An exception here ends the monitor loop and leaves the last count in place.
                WindowsNotInstalledUpdates = WindowsUpdate.GetUpdateModuleCount();
                MonitorLog.Log(LogSeverity.Info, string.Format("Windows not isntalled updates: {0}", WindowsNotInstalledUpdates));
            }
        }
    }
}
