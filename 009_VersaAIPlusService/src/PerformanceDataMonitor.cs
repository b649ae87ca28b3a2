/*
 * Wraps an external performance monitor as a singleton without its own thread; Start and Stop call
 * the Performance library and set IsDataReady to match.
 */
using static VersaAIPlusLog.Logger;
using SoldaZa.System;
using MonitorLog = VersaAIPlusLog.Logger;

namespace VersaAIPlusService
{
    namespace Device
    {
        public class PerformanceDataMonitor
        {
            public bool IsDataReady { get; private set; }

            private PerformanceDataMonitor()
            {

            }

            public static PerformanceDataMonitor Instance { get; } = new PerformanceDataMonitor();

            public void Start()
            {
                Performance.StartPerformanceMonitor();
                // Set right after the start call returns, without waiting for any sample to be
                // collected.
                IsDataReady = true;
                MonitorLog.Log(LogSeverity.Info, "Monitor started.");
            }

            public void Stop()
            {
                Performance.StopPerformanceMonitor();
                IsDataReady = false;
                MonitorLog.Log(LogSeverity.Info, "Monitor stoped.");
            }
        }
    }
}
