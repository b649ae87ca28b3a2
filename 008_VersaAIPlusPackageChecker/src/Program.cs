/*
 * Runs one check for a newer library installer and forwards the result to the library checker over
 * a named pipe. Main sets up logging and exits with code 1 if another instance holds the same app
 * GUID. It then opens the pipe channel, registers it with the IPC broker, asks the app service
 * manager for an installer path and sends that path as a silent-upgrade event. After a
 * three-second pause the channel is stopped and finalized.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BelroVan.IPC;
using BelroVan.IPC.NamedPipe;
using BelroVan.Defines;
using BelroVan.Util;
using VersaAIPlusLog;

using VersaAIPlusPackageChecker.Core;
using VersaAIPlusPackageChecker.Broker;

namespace VersaAIPlusPackageChecker
{
    static class Program
    {
        private static NamedPipeChannel channel_PackageChecker_LibraryUpdater = null;

        static string appGuid = "{3DC7345E-2D40-4CD1-81FD-4EE57F91D3E8}";

        static async Task Main(string[] args)
        {
            Logger.Setup(new Logger.Configuration()
            {
                LogIdentifier = "VersaAIPlusPackageChecker",
                FileNameEnding = null,
                FileSizeRollOverKb = 5 * 1024,
                ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fabrikam\AICM")
            });

            Logger.Log(Logger.LogSeverity.Info, "VersaAIPlusPackageChecker begin");

            if (!SingleInstance.Initialize(appGuid, null))
            {
                Logger.Log(Logger.LogSeverity.Info, "already had one instance running, current exit");
                Environment.Exit(1);
            }

            // The channel must be registered before the broker send below, which targets the same
            // library checker ID this channel connects to.
            InitIPC();

            var installerPath = await AppServiceManager.Instance.HandleLibraryInstallerAsync();

            // The path is sent as returned, including an empty string when no newer installer was
            // extracted.
            await AppUpdateBroker.Instance.NotifyLibraryNeedSilentUpgradeAsync(installerPath);

            await Task.Delay(3000);

            FinalizeIPC();
        }

        static void InitIPC()
        {
            channel_PackageChecker_LibraryUpdater = new NamedPipeChannel();
            channel_PackageChecker_LibraryUpdater.Initialize(IPCAppIDs.IPCAppID_PackageChecker, IPCAppIDs.IPCAppID_LibraryChecker, true);
            channel_PackageChecker_LibraryUpdater.Start();

            IPCBroker.Instance.AddChannel(channel_PackageChecker_LibraryUpdater);
        }

        static void FinalizeIPC()
        {
            if (channel_PackageChecker_LibraryUpdater != null)
            {
                channel_PackageChecker_LibraryUpdater.Stop();
                channel_PackageChecker_LibraryUpdater.Finialize();
            }
        }
    }
}
