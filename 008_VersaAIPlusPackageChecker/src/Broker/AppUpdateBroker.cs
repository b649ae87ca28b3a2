/*
 * Tells the library checker process, over the shared IPC broker, where an installer for a silent
 * library upgrade can be found. The singleton wraps the path in an event, sends it to one fixed
 * app ID and reports whether the send succeeded. An exception is logged and yields false instead
 * of propagating.
 */
using System;

using VersaAIPlusLog;
using BelroVan.IPC;
using BelroVan.IPC.Protocol.Update;
using BelroVan.Util;
using BelroVan.Defines;
using System.Threading.Tasks;

namespace VersaAIPlusPackageChecker.Broker
{
    class AppUpdateBroker
    {
        public static AppUpdateBroker Instance { get; } = new AppUpdateBroker();
        private AppUpdateBroker()
        { }

        public async Task<bool> NotifyLibraryNeedSilentUpgradeAsync(string installerPath)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            // Stays false unless SendEventAsync completes and reports success; the catch leaves it
            // untouched.
            bool result = false;

            try
            {
                // The payload goes as JSON inside an IPCEvent of type LibrarySilentUpgrade,
                // addressed to the library checker ID.
                var dataJson = JsonConverter.ToJson(new LibrarySilentInstallEvent()
                {
                    LibraryInstallerPath = installerPath
                });
                var ipcEvent = new IPCEvent(IPCEventType.LibrarySilentUpgrade, dataJson);
                result = await IPCBroker.Instance.SendEventAsync(IPCAppIDs.IPCAppID_LibraryChecker, ipcEvent);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");

            return result;
        }
    }
}
