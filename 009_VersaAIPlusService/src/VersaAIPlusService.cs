/*
 * Hosts the Windows service that starts the shared pipe server, a Windows update monitor, a
 * repeating timer and a background core task, and tears them down in OnStop. The core task waits
 * for explorer.exe and for OOBE to finish, then writes the OOBE marker and flag files. The timer
 * polls on its own interval; once the completed flag file exists, it stops itself and launches the
 * library checker unless the UI process is running. On resume from sleep, the timer and core task
 * are discarded and started afresh. Two locks keep timer replacement and core-task start or cancel
 * from interleaving across the timer, power-event and service threads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using VersaAIPlusLog;
using VersaAIPlusService.Broker;
using System.Timers;
using VersaAIPlusService.Util;
using BelroVan.Defines;
using BelroVan.Util;
using VersaAIPlusService.Device.Monitor;

namespace VersaAIPlusService
{
    public class VersaAIPlusService : ServiceBase
    {
        /// <summary>
        /// Replaced or set to null only under _timerLock.
        /// </summary>
        private System.Timers.Timer diagnosticLogTimer;
        /// <summary>
        /// _currentCoreTask, _cts and _isTaskRunning are read and written only under _taskLock.
        /// </summary>
        private Task<bool> _currentCoreTask;
        private CancellationTokenSource _cts;
        private readonly object _timerLock = new object();
        private readonly object _taskLock = new object();
        private bool _isTaskRunning = false;
        private System.ComponentModel.IContainer components = null;

        public VersaAIPlusService()
        {
            InitializeComponent();
            // Without this, OnPowerEvent is not called, and the timer and core task would not
            // restart after resume.
            CanHandlePowerEvent = true;
            // Log files roll over at 5 * 1024 KB, that is 5 MB, and are written under the
            // machine-wide common application data folder.
            Logger.Setup(new Logger.Configuration
            {
                LogIdentifier = "VersaAIPlusService",
                FileNameEnding = null,
                FileSizeRollOverKb = 5 * 1024,
                ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALTETIX\\AICM")
            });
            SoldaZa.Utils.LogManager.Logger = new SoldaZaLogger();
        }

        protected override void OnStart(string[] args)
        {
            Logger.Log(Logger.LogSeverity.Debug, "service start");
            // 0、grant clients access to dirs/files
            AccessControlHelper.InitAccessControlForVersaAIPlus();

            // init ipc pipe
            InitIPCChannel();

            // Started after the pipe server comes up, and stopped first in OnStop.
            WindowsUpdateMonitor2.Instance.Start();

            // Get timer value
            int minuteValue = GetTimerInterval();
            // Timer checks whether explorer.exe has been initiated every 5 minutes and run until the explorer.exe is initiated. 
            StartOneTimeTimer(minuteValue);
            
            // The workload runs through Task.Run, so OnStart returns without waiting for
            // explorer.exe or OOBE.
            StartCoreTask();

            FlagChecker.Instance.VerifyStartupLogFlags();
            
            // When a process with the UI's name is already running at service start, device-info
            // monitoring begins right away.
            int uwpPrcCnt = Process.GetProcessesByName(AppInfo.UWPProcessName).Count();
            if (uwpPrcCnt > 0)
            {
                Logger.Log(Logger.LogSeverity.Debug, "UI exited");
                // do some init requried by UI
                DeviceInfoBroker.Instance.StartMonitor();
            }
        }

        protected override void OnStop()
        {
            Logger.Log(Logger.LogSeverity.Debug, "service stop");

            // The update monitor, timer and core task are stopped before the pipe server is
            // closed.
            WindowsUpdateMonitor2.Instance.Stop();
            StopTimer();
            CancelCurrenCoreTask();
            CleanupIPCChannel();
        }

        private void InitIPCChannel()
        {
            Logger.Log(Logger.LogSeverity.Debug, "init ipc channel");
            
            // Pipe security stays on unless the test-mode registry value turns it off.
            bool isPipeSecurityEnable = GetServicePipeSecurityEnableState();
            Logger.Log(Logger.LogSeverity.Debug, $"Service pipe security enable state:{isPipeSecurityEnable}");

            // The service's IPC app id is used as the pipe name.
            LAPPipeServer.Instance.Initialize(IPCAppIDs.IPCAppID_Service, isPipeSecurityEnable);
            LAPPipeServer.Instance.Start();

            DeviceInfoBroker.Instance.Initialize();
        }

        private void CleanupIPCChannel()
        {
            Logger.Log(Logger.LogSeverity.Debug, "clean up ipc channel");

            LAPPipeServer.Instance.Stop();
            LAPPipeServer.Instance.Finialize();
        }

        private bool GetServicePipeSecurityEnableState()
        {
            bool isPipeSecurityEnable = true;
            try
            {
                // Security is turned off only when the value is present and unboxes to 0. A
                // missing key or value, or a value that is not a boxed int, makes the cast throw,
                // and the empty catch keeps the default true.
                isPipeSecurityEnable = (int)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\AICM\TestMode", false)?.GetValue("IsServicePipeSecurityEnable") != 0;
            }
            catch
            {
            }

            return isPipeSecurityEnable;
        }

        /// <summary>
        /// Returns the registry minutes when readable and 5 otherwise. For example, TimerMinutes
        /// "2" gives 2, while an absent or non-numeric value gives 5.
        /// </summary>
        private int GetTimerInterval()
        {
            int minutes = 5;
            if(TryGetRegistryTimerValue(out minutes))
            {
                Logger.Log(Logger.LogSeverity.Debug, $"debug time:{minutes}");
                return minutes;
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Debug, $"use :{minutes} mins");
                return 5;
            }
        }

        /// <summary>
        /// Accepts any value whose ToString parses as an int, so both a DWORD and a numeric string
        /// work. minutes stays 5 whenever false is returned.
        /// </summary>
        private bool TryGetRegistryTimerValue(out int minutes)
        {
            minutes = 5;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\AICM"))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("TimerMinutes");
                        if (value != null && int.TryParse(value.ToString(), out int parsedValue))
                        {
                            minutes = parsedValue;
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }            

            return false;
        }
        private void StartOneTimeTimer(int minutes)
        {
            // 1 minutes = 60 seconds and 1 second = 1000 millisecond
            var timerInterval = minutes * 60 * 1000;

            lock (_timerLock)
            {
                // An earlier timer is stopped and disposed first, so only the new timer keeps
                // firing.
                if (diagnosticLogTimer != null)
                {
                    diagnosticLogTimer.Stop();
                    diagnosticLogTimer.Dispose();
                }

                diagnosticLogTimer = new System.Timers.Timer(timerInterval)
                {
                    AutoReset = true, // Repeat until the service is stopped, which can happen due to a sleep event
                    Enabled = true
                };

                diagnosticLogTimer.Elapsed += OnTimerElapsed;
                diagnosticLogTimer.Start();

                Logger.Log(Logger.LogSeverity.Debug, $"timer start mins:{minutes}");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick. It returns early while explorer.exe has no
        /// process id, so the timer keeps retrying until the shell is up.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Logger.Log(Logger.LogSeverity.Debug, "Timer Trigger");
                int res = ProcessHelper.GetExplorerProcessId();
                Logger.Log(Logger.LogSeverity.Debug, $"Explorer.exe process id is {res}");
                if (res == ProcessHelper.ERROR_CODE)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "Explorer.exe process id is ERROR_CODE");
                    return;
                }

                // Once the completed flag file exists, which CoreWorkLoad creates, the timer stops
                // after this tick.
                if (FlagChecker.Instance.IsOOBECompletedFlagFileExisted())
                {
                    StopTimer();

                    // The library checker is launched only when the UI process is not running.
                    if (!ProcessUtils.IsProcessExistsByName(AppInfo.UWPProcessName))
                    {
                        UpgradeHelper.LaunchLibraryChecker();
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Debug, "IsOOBECompletedFlagFile Not Existed");
                }
            }
            catch
            {
                // Any exception ends polling, and the timer is not restarted until the next start
                // or resume.
                StopTimer();
            }
        }

        /// <summary>
        /// After an automatic resume from sleep, the timer and core task are discarded and both
        /// start again with a freshly read interval. Other power events pass straight to the base
        /// class.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            try
            {
                if (powerStatus == PowerBroadcastStatus.ResumeAutomatic)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "Resume Automatic");

                    StopTimer();
                    // Clearing the running flag here is what lets StartCoreTask below launch a new
                    // task instead of returning early.
                    CancelCurrenCoreTask();

                    int minutes = GetTimerInterval();
                    StartOneTimeTimer(minutes);
                    StartCoreTask();

                    FlagChecker.Instance.VerifyStartupLogFlags();
                }
            }
            catch
            {
            }

            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// Returns true once the start-up flag files are written; cancellation surfaces as an
        /// exception from Task.Delay.
        /// </summary>
        private async Task<bool> CoreWorkLoad(CancellationToken cancellationToken)
        {
            Logger.Log(Logger.LogSeverity.Debug, "Core work start");

            int explorerPid = ProcessHelper.GetExplorerProcessId();
            // Polls once a second until explorer.exe has a process id.
            while (explorerPid == ProcessHelper.ERROR_CODE)
            {
                await Task.Delay(1000, cancellationToken);
                explorerPid = ProcessHelper.GetExplorerProcessId();
            }

            Logger.Log(Logger.LogSeverity.Debug, $"Explorer.exe process id is {explorerPid}");

            // OOBE is checked only when the completed marker file is missing. It is then polled
            // every 10 seconds, with no retry limit, until it reports complete.
            if (!FlagChecker.Instance.IsOOBECompletedFileExisted())
            {
                Logger.Log(Logger.LogSeverity.Debug, "oobe_completed_file_path not existed");

                bool isOOBECompleted = OOBEHelper.IsOobeCompleted();
                Logger.Log(Logger.LogSeverity.Debug, $"OOBE completed is {isOOBECompleted}");

                int retryCnt = 0;
                while (!isOOBECompleted)
                {
                    await Task.Delay(10 * 1000, cancellationToken);
                    isOOBECompleted = OOBEHelper.IsOobeCompleted();
                    retryCnt++;
                    Logger.Log(Logger.LogSeverity.Debug, $"OOBE completed is {isOOBECompleted}, retry count is {retryCnt}");
                }             
             }

            // Reached on both paths, whether the marker already existed or OOBE has just finished.
            FlagChecker.Instance.CreateOOBECompletedFile();

            // While the flag file is missing, the result rests on MonitorFirstLaunchFileTime. If
            // it returns false, the task ends with false before the flag file is written, so the
            // timer keeps polling.
            if (!FlagChecker.Instance.IsOOBECompletedFlagFileExisted())
            {
                bool isExistsFirstLaunch = await FlagChecker.Instance.MonitorFirstLaunchFileTime(cancellationToken);
                if (!isExistsFirstLaunch)
                {
                    return false;
                }

                // OOBE completed
                FlagChecker.Instance.CreateOOBECompletedFlagFile();
            }

            // A final 2-second pause, also cancellable, before reporting success.
            await Task.Delay(2000, cancellationToken);

            return true;
        }

        /// <summary>
        /// At most one core task runs at a time. A call while the flag is set only logs and
        /// returns.
        /// </summary>
        private void StartCoreTask()
        {
            lock (_taskLock)
            {
                if (_isTaskRunning)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "_currentCoreTask is running");
                    return;
                }

                _isTaskRunning = true;

                // Cancels the source of any previous run before replacing it.
                _cts?.Cancel();
                _cts = new CancellationTokenSource();

                // The token is taken now, so the workload keeps its own run's token.
                CancellationToken token = _cts.Token;
                _currentCoreTask = Task.Run(async () =>
                {
                    return await CoreWorkLoad(token);
                });

                // The continuation clears the running flag under the same lock, whatever the
                // outcome. An OperationCanceledException from the delays ends the task as canceled
                // and lands in the cancel branch.
                _ = _currentCoreTask.ContinueWith(task =>
                {
                    lock (_taskLock)
                    {
                        _isTaskRunning = false;
                        if (task.IsFaulted)
                        {
                            Logger.Log(Logger.LogSeverity.Debug, $"core task fail: {task.Exception?.Message}");
                        }
                        else if (task.IsCanceled)
                        {
                            Logger.Log(Logger.LogSeverity.Debug, "core task cancel");
                        }
                        else
                        {
                            // Result is read only from a task that ran to completion.
                            Logger.Log(Logger.LogSeverity.Debug, $"core task result:{task.Result}");
                        }
                    }
                }, TaskScheduler.Default);
            }
        }
     
        /// <summary>
        /// Repeated calls only log, since the field is null after the first.
        /// </summary>
        private void StopTimer()
        {
            lock (_timerLock)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Stop diagnosticLogTimer");
                if (diagnosticLogTimer != null)
                {
                    diagnosticLogTimer.Stop();
                    diagnosticLogTimer.Dispose();
                    diagnosticLogTimer = null;
                }
            }
        }

        /// <summary>
        /// Cancels the token so the workload's next delay throws, and drops the task and its flag
        /// at once rather than waiting for the task to finish.
        /// </summary>
        private void CancelCurrenCoreTask()
        {
            lock (_taskLock)
            {
                _cts?.Cancel();
                _cts = null;
                _currentCoreTask = null;
                _isTaskRunning = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the same service name that ProjectInstaller registers.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "VersaAIPlusService";
        }

    }
}
