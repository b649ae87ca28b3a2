/*
 * Every hour, on the BaseMonitor thread, calls the WindowsUpdate library's start routine and
 * records in IsExecuted that it ran; Stop ends the loop and then calls the library's stop routine.
 */
using static VersaAIPlusLog.Logger;
using SoldaZa.System;
using MonitorLog = VersaAIPlusLog.Logger;

namespace VersaAIPlusService
{
    namespace Device.Monitor
    {
        public class WindowsUpdateMonitor2 : BaseMonitor
        {
            /// <summary>
            /// First set on the first tick, which runs right after Start, and never reset here, not
            /// even by Stop.
            /// </summary>
            public bool IsExecuted = false;

            private WindowsUpdateMonitor2()
            {
                monitorInterval = 3600000; // 1 hour
            }

            public static WindowsUpdateMonitor2 Instance { get; } = new WindowsUpdateMonitor2();

            public override void Start()
            {
                base.Start();
                MonitorLog.Log(LogSeverity.Info, "Monitor started.");
            }

            public override void Stop()
            {
                base.Stop();
                WindowsUpdate.StopWindowsUpdateMonitor();
                MonitorLog.Log(LogSeverity.Info, "Monitor stoped.");
            }

            protected override void MonitorWorker()
            {
                MonitorLog.Log(LogSeverity.Info, ".Start Windows Update Monitor begin");
                WindowsUpdate.StartWindowsUpdateMonitor();
                IsExecuted = true;
            }
        }
    }
}
