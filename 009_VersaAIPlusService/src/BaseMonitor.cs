/*
 * Runs a subclass's periodic work on a dedicated thread. Start creates a cancellation source and a
 * thread under a lock. The worker calls MonitorWorker, marks data ready and waits monitorInterval
 * milliseconds, repeating until the token is cancelled. Stop cancels the token, waits for the
 * thread and resets State, so Start and Stop alternate, each acting only in the opposite state.
 * Subclasses set monitorInterval in their constructors and override MonitorWorker.
 */
using System.Threading;
using System.Threading.Tasks;
using MonitorLog = VersaAIPlusLog.Logger;

namespace VersaAIPlusService
{
    namespace Device
    {
        public class BaseMonitor
        {
            /// <summary>
            /// This is the wait after each MonitorWorker call, not a fixed period; the first call
            /// runs as soon as the thread starts, before any wait.
            /// </summary>
            protected int monitorInterval = 1000;   // ms
            protected CancellationTokenSource cts;
            public MonitorState State { get; private set; }
            public bool IsDataReady { get; set; }

            private readonly object lockObj = new object();
            private Thread monitorThread;

            public virtual void Start()
            {
                lock (lockObj)
                {
                    // Ignored unless the state is Stoped, so a second Start while Running does not
                    // create another thread.
                    if (State == MonitorState.Stoped)
                    {
                        if (cts != null)
                        {
                            cts.Dispose();
                            cts = null;
                        }
                        // A fresh source is needed because a cancelled one cannot be reset.
                        cts = new CancellationTokenSource();
                        monitorThread = new Thread(Worker);
                        monitorThread.Start(cts.Token);

                        State = MonitorState.Running;
                    }
                }
            }

            public virtual void Stop()
            {
                lock (lockObj)
                {
                    if (State == MonitorState.Running)
                    {
                        if (cts != null && !cts.IsCancellationRequested)
                        {
                            cts.Cancel();
                            cts.Dispose();
                            cts = null;
                        }
                        // Join gives the worker up to 1000 ms to leave its loop after
                        // cancellation.
                        if (monitorThread != null)
                        {
                            // ensure closed
                            if(!monitorThread.Join(1000))
                            {
                                // abort thread
                                monitorThread.Abort();
                            }
                            monitorThread = null;
                        }
                        State = MonitorState.Stoped;
                    }
                }
            }

            private async void Worker(object obj)
            {
                MonitorLog.Log(MonitorLog.LogSeverity.Info, "Monitor task started");
                CancellationToken token = (CancellationToken)obj;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        MonitorWorker();
                        IsDataReady = true;
                        await Task.Delay(monitorInterval, token);
                    }
                    catch (TaskCanceledException)
                    {
                        MonitorLog.Log(MonitorLog.LogSeverity.Info, "Monitor task canceled");
                        break;
                    }
                    catch (System.Exception ex)
                    {
                        MonitorLog.Log(ex, "Monitor task error.");
                        // Any other exception ends the loop, but State stays Running, so Start
                        // does nothing until Stop has been called.
                        break;
                    }
                }
                MonitorLog.Log(MonitorLog.LogSeverity.Info, "Monitor task stoped");
            }

            protected virtual void MonitorWorker()
            {

            }
        }
    }
}
