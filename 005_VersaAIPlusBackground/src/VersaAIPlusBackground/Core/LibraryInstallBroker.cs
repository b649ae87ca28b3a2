/*
 * Handles LibraryInstall requests by copying a bundled installer into the app's local data folder
 * and running it silently if the validator reports it as trusted. It then compares the installer's
 * product version with the installed library's version to choose the error code in the reply.
 * Initialize must run for the IPCBroker to route requests here. The reply carries NoError only
 * when the library is installed and both versions match; every other outcome reports
 * RebootRequired.
 */
using Evritra.CertificateValidation;
using System;
using System.Diagnostics;
using System.IO;
using VersaAIPlusBackground.Utils;
using BelroVan.IPC;
using VersaAIPlusLog;
using Windows.Storage;

namespace VersaAIPlusBackground.Core
{
    public class LibraryInstallBroker
    {
        /// <summary>
        /// Resolved against the app's base directory, so the ..\\ step reaches a Dependency folder
        /// one level above that directory.
        /// </summary>
        private static readonly string VersaAIPlusLibraryInstallerOriginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\Dependency\\VersaAIPlusLibrary_x64.exe");
        /// <summary>
        /// The installer is run and version-checked from this copy under the local data folder, not
        /// from the bundled path.
        /// </summary>
        private static readonly string VersaAIPlusLibraryInstallerDirectory = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Dependency");
        private static readonly string VersaAIPlusLibraryInstallerPath = Path.Combine(VersaAIPlusLibraryInstallerDirectory, "VersaAIPlusLibrary_x64.exe");
        public static LibraryInstallBroker Instance { get; } = new LibraryInstallBroker();

        private LibraryInstallBroker()
        {
        }

        public int Initialize()
        {
            IPCBroker.Instance.RegisterHandler(IPCRequestType.LibraryInstall, LibraryInstallHandle);

            return 0;
        }

        private async void LibraryInstallHandle(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Debug, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);
            // Preset to ErrorUnknown; every path below overwrites it before the reply is sent.
            response.Error = IPCError.ErrorUnknown;

            try
            {
                if (!Directory.Exists(VersaAIPlusLibraryInstallerDirectory))
                {
                    Directory.CreateDirectory(VersaAIPlusLibraryInstallerDirectory);
                }

                // Overwrite is true, so a copy left by an earlier request is replaced, and the
                // version read below comes from the bundled file.
                File.Copy(VersaAIPlusLibraryInstallerOriginPath, VersaAIPlusLibraryInstallerPath, true);

                // Only a file that the validator reports as Trusted is started; otherwise the
                // install is skipped, but the installed-version check below still decides the
                // reply.
                if (FileValidator.GetTrustStatus(VersaAIPlusLibraryInstallerPath) == TrustStatus.Trusted)
                {
                    using (var versaAIPlusLibraryInstaller = new Process())
                    {
                        versaAIPlusLibraryInstaller.StartInfo = new ProcessStartInfo
                        {
                            FileName = VersaAIPlusLibraryInstallerPath,
                            Arguments = "/SP- /VERYSILENT /NORESTART /SUPPRESSMSGBOXES /SILENTUPDATE /NOCLOSEAPPLICATIONS /LOG",
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardError = true,
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true
                        };
                        versaAIPlusLibraryInstaller.Start();
                        // Blocks this handler until the installer exits, so the check below sees
                        // the finished install; the exit code is not read.
                        versaAIPlusLibraryInstaller.WaitForExit();
                    }
                }

                if (LibraryHelper.IsLAVIEAIPlusLibraryInstalled())
                {
                    var versionInstaller = new Version(FileVersionInfo.GetVersionInfo(VersaAIPlusLibraryInstallerPath).ProductVersion);
                    var versionLocal = new Version(LibraryHelper.GetLAVIEAIPlusLibraryVersion());

                    if (versionInstaller != versionLocal)
                    {
                        response.Error = IPCError.RebootRequired;
                    }
                    else
                    {
                        response.Error = IPCError.NoError;
                    }
                }
                else
                {
                    response.Error = IPCError.RebootRequired;
                }
            }
            catch (Exception e)
            {
                // Any failure, including copy, parse or start errors, is reported as
                // RebootRequired rather than ErrorUnknown.
                response.Error = IPCError.RebootRequired;
                Logger.Log(e, "LibraryInstallBroke.LibraryInstallHandle exception");
            }

            await IPCBroker.Instance.SendResponseAsync(channel, response);

            Logger.Log(Logger.LogSeverity.Debug, "method end");
        }
    }
}
