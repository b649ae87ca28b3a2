/*
 * Every 10 s on the BaseMonitor thread, counts running processes named AppInfo.UWPProcessName and
 * raises UIClosed when none exist.
 */
using System;
using System.Diagnostics;
using System.Linq;
using BelroVan.Defines;
using static VersaAIPlusLog.Logger;
using MonitorLog = VersaAIPlusLog.Logger;

namespace VersaAIPlusService
{
    namespace Device.Monitor
    {
        public class UIMonitor : BaseMonitor
        {
            public event EventHandler UIClosed;

            private UIMonitor()
            {
                monitorInterval = 10000; // 10s
            }

            public static UIMonitor Instance { get; } = new UIMonitor();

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
                int processCount = Process.GetProcessesByName(AppInfo.UWPProcessName).Count();
                // The event is raised on each tick while no such process runs, so subscribers see
                // it every 10 s until the monitor is stopped or the process reappears; handlers
                // run synchronously inside the tick.
                if (processCount == 0)
                {
                    MonitorLog.Log(LogSeverity.Info, "UI exited");
                    UIClosed?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
