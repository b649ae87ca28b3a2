/*
 * Handles the library silent-upgrade IPC event. Initialize registers a handler with the IPC
 * broker. When the event arrives, the handler raises PackageInstalledEvent and reads the installer
 * path from the JSON payload. It can sleep for a debug-configured delay, then runs the installer.
 * Whatever happens, the handler ends by calling Program.TriggerExit, so one event lets the waiting
 * Main finish.
 */
using BelroVan.IPC;
using VersaAIPlusLog;
using BelroVan.Util;
using VersaAIPlusLibraryChecker.Utils;
using BelroVan.IPC.Protocol.Update;
using System.Threading;
using System;

namespace VersaAIPlusLibraryChecker.Broker
{
    internal class UpdateBroker
    {
        public static UpdateBroker Instance { get; } = new UpdateBroker();

        private UpdateBroker() { }

        public event Action PackageInstalledEvent;

        /// <summary>
        /// Hooks the handler into IPCBroker so upgrade events reach this class; returns 0 in every
        /// case.
        /// </summary>
        public int Initialize()
        {
            IPCBroker.Instance.RegisterHandler(IPCEventType.LibrarySilentUpgrade, LibrarySilentUpgradeEventHandler);
            return 0;
        }

        private void LibrarySilentUpgradeEventHandler(IIPCChannel channel, IPCEvent ipcEvent)
        {
            Logger.Log(Logger.LogSeverity.Info, "method enter");
            try
            {
                // Raised before the payload is parsed, so Program cancels its wait even when the
                // payload is empty, invalid or has no installer path.
                PackageInstalledEvent?.Invoke();
                if (ipcEvent != null && !string.IsNullOrEmpty(ipcEvent.Payload))
                {
                    var e = ipcEvent.Payload.FromJson<LibrarySilentInstallEvent>();
                    if (e != null)
                    {
                        string libraryInstallerPath = e.LibraryInstallerPath;
                        if (string.IsNullOrEmpty(libraryInstallerPath))
                        {
                            Logger.Log(Logger.LogSeverity.Info, "libraryInstallerPath IsNullOrEmpty, no need to update library");
                            return;
                        }

                        // 检测测试延时执行的配置
                        var testDelay = TestUpdateLibrary.CheckDebugValue();
                        // The delay is in seconds; for example 5 sleeps 5000 ms on the handler's
                        // thread before the installer starts.
                        if (testDelay > 0)
                        {
                            Logger.Log(Logger.LogSeverity.Info, "Update testDelay");
                            Thread.Sleep(testDelay * 1000);
                        }

                        var result = LibraryInstallUtil.InstallLibrary(libraryInstallerPath);
                        Logger.Log(Logger.LogSeverity.Info, $"Library installation result is {result}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }
            finally
            {
                // Runs on every path, including the early return and exceptions, setting the exit
                // signal Main waits on after cancellation.
                Program.TriggerExit();
            }
     
            // Not logged when the empty-path early return is taken.
            Logger.Log(Logger.LogSeverity.Info, "method leave");
        }
    }
}
