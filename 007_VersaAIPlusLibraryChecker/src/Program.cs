/*
 * Entry point of a single-instance helper process. It sets up logging and opens a named-pipe IPC
 * channel to the package checker. It then launches the package checker in the active console
 * session and waits for it to exit. When UpdateBroker raises PackageInstalledEvent the wait is
 * cancelled, Main blocks on the exit signal that the upgrade handler sets, and the process exits
 * with code 0. If the package checker exits on its own, or the launch fails, the process exits
 * with code 1. Every exit path goes through ProcessExit, which tears down the IPC channel before
 * calling Environment.Exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BelroVan.Defines;
using BelroVan.IPC;
using BelroVan.IPC.NamedPipe;
using BelroVan.Util;
using VersaAIPlusLibraryChecker.Broker;
using VersaAIPlusLibraryChecker.Utils;
using VersaAIPlusLog;

namespace VersaAIPlusLibraryChecker
{
    internal class Program
    {
        /// <summary>
        /// Manual-reset, so once TriggerExit sets it, it stays set for any later wait.
        /// </summary>
        private static readonly ManualResetEvent _exitSignal = new ManualResetEvent(false);

        private static NamedPipeChannel channel_LibraryChecker_PackageChecker = null;
        /// <summary>
        /// Passed to SingleInstance.Initialize as the key that identifies this application's
        /// instance.
        /// </summary>
        private static string appGuid = "{9B34DA5C-0110-472F-A403-620F773FA3C8}";

        static async Task Main(string[] args)
        {
            Logger.Setup(new Logger.Configuration
            {
                LogIdentifier = "VersaAIPlusLibraryChecker",
                FileNameEnding = null,
                FileSizeRollOverKb = 5120,
                ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALTETIX\\AICM")
            });
            Logger.Log(Logger.LogSeverity.Info, "VersaAIPlusLibraryChecker begin");
            // A second instance exits with code 1 before any IPC channel is opened.
            if (!SingleInstance.Initialize(appGuid, null))
            {
                // terminate the application
                Logger.Log(Logger.LogSeverity.Info, "already had one instance running, current exit");
                Environment.Exit(1);
            }

            // The channel and the upgrade handler are set up before the package checker is
            // launched, so they are already in place when it starts.
            InitIPC();

            UpdateBroker.Instance.Initialize();
            UpdateBroker.Instance.PackageInstalledEvent += PackageInstalledEvent;

            // 启动VersaAIPlusPackageChecker
            if (!LaunchPackageChecker(out int processId, "") || processId <= 0)
            {
                // Environment.Exit does not return, so Main never reaches the wait with an invalid
                // process id.
                ProcessExit(false);
            }
           
            Logger.Log(Logger.LogSeverity.Info, $"Launch package checker success, process id is {processId}");
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    // Blocks synchronously inside async Main; PackageInstalledEvent cancels
                    // cancellationTokenSource, which makes this wait throw a cancellation
                    // exception.
                    ProcessHelper.WaitForExitAsync(process, cancellationTokenSource.Token).GetAwaiter().GetResult();
                }
            }
            catch (TaskCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException, so this clause
                // catches it first; both branches then do the same thing.
                Logger.Log(Logger.LogSeverity.Info, "task cancelled");
                // Waits until the upgrade handler has finished installing and called TriggerExit
                // before exiting with code 0.
                _exitSignal.WaitOne();
                ProcessExit(true);
            }
            catch (OperationCanceledException)
            {
                Logger.Log(Logger.LogSeverity.Info, "task cancelled");
                _exitSignal.WaitOne();
                ProcessExit(true);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method error");
            }

            // Reached when the package checker exits by itself or an unexpected error occurs.
            ProcessExit(false);
        }

        private static void InitIPC()
        {
            channel_LibraryChecker_PackageChecker = new NamedPipeChannel();
            channel_LibraryChecker_PackageChecker.Initialize(IPCAppIDs.IPCAppID_LibraryChecker, IPCAppIDs.IPCAppID_PackageChecker, true);
            channel_LibraryChecker_PackageChecker.Start();
            IPCBroker.Instance.AddChannel(channel_LibraryChecker_PackageChecker);
        }
        
        private static bool LaunchPackageChecker(out int processId, string cmdLine = "")
        {
            processId = -1;
            // Any exception is logged and reported as false; Main also treats a non-positive
            // processId as a failed launch.
            try
            {
                string strPath = Path.Combine(AppInfo.LibraryInstallPath, "VersaAIPlusPackageChecker.exe");
                return ProcessLauncher.LaunchProcessInUserSession(SessionHelper.GetActiveConsoleSessionId(), strPath, cmdLine,
                    false, out processId);
            }
            catch (System.ComponentModel.Win32Exception w32Ex)
            {
                Logger.Log(w32Ex, $"Win32Exception, error code is {w32Ex.NativeErrorCode}");
                return false;
            }
            catch (Exception e)
            {
                Logger.Log(e, "Launch package checker failed");
                return false;
            }
           
        }

        public static void TriggerExit()
        {
            // WaitOne(0) only polls the signal, so calling TriggerExit again after it is set
            // changes nothing.
            if (_exitSignal.WaitOne(0))
            {
                return;
            }

            _exitSignal.Set();
        }

        private static void PackageInstalledEvent()
        {
            try
            {
                // Any exception from Cancel, such as one thrown by a registered callback, is
                // ignored.
                cancellationTokenSource.Cancel();
            }
            catch
            {

            }
        }

        private static void ProcessExit(bool isSuccess)
        {
            // The channel is stopped and finalized before Environment.Exit.
            FinalizeIPC();
            if (isSuccess)
            {
                Environment.Exit(0);
            }
            else
            {
                Environment.Exit(1);
            }
        }

        private static void FinalizeIPC()
        {
            if (channel_LibraryChecker_PackageChecker != null)
            {
                channel_LibraryChecker_PackageChecker.Stop();
                channel_LibraryChecker_PackageChecker.Finialize();
            }
        }

        /// <summary>
        /// Shared by Main's wait and PackageInstalledEvent; static initializers run before Main, so
        /// it exists when Main reads it.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
    }
}
