/*
 * Asks a packaged app service, reached by a fixed service name and package family name, for a
 * library installer, and returns a usable installer path or an empty string. The singleton keeps
 * one AppServiceConnection in updateService, which both private helpers read, and each helper
 * turns a WinRT async operation into a Task through a TaskCompletionSource. The main method runs
 * two commands in order. GetLibraryInstallerPath is kept only when its file is a newer version
 * than the installed library, and the path returned by ExtractLibraryInstaller then becomes the
 * result.
 */
using Windows.ApplicationModel.AppService;
using VersaAIPlusLog;

using BelroVan.Util;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace VersaAIPlusPackageChecker.Core
{
    class AppServiceManager
    {
        /// <summary>
        /// Null when no connection is open. HandleLibraryInstallerAsync sets and clears it, and
        /// both helpers return Unknown or null while it is null.
        /// </summary>
        AppServiceConnection updateService;

        string appServiceName = "nec.versaaiplus.appupdate";
        string packageFamilyName = "B3CD3740.VersaAIPlus_md25j3s46526j";

        public static AppServiceManager Instance { get; } = new AppServiceManager();
        private AppServiceManager()
        { }

        /// <summary>
        /// Returns the extracted installer path, or an empty string when the service cannot be
        /// opened, a reply fails or has no path, or the offered installer is not newer. A
        /// connection left from an earlier call is reused rather than opened again.
        /// </summary>
        internal async Task<string> HandleLibraryInstallerAsync()
        {
            if (updateService == null)
            {
                updateService = new AppServiceConnection();
                updateService.AppServiceName = appServiceName;
                updateService.PackageFamilyName = packageFamilyName;

                AppServiceConnectionStatus openStatus;
                try
                {
                    openStatus = await OpenAppServiceAsync();
                }
                catch (System.Exception)
                {
                    // A faulted or cancelled open is a failed open.
                    openStatus = AppServiceConnectionStatus.Unknown;
                }
                // Any status other than Success clears the field, so a later call builds a fresh
                // connection instead of reusing one that never opened.
                if (openStatus != AppServiceConnectionStatus.Success)
                {
                    updateService = null;
                    Logger.Log(Logger.LogSeverity.Info, $"UpdateService openAsync failed, result is {openStatus}");
                    return string.Empty;
                }
            }

            //get latest library installer
            var message = new ValueSet();
            message.Add("Command", "GetLibraryInstallerPath");
            // The helper returns null on its own only when the field is null, without contacting
            // the service.
            var response = await SendMessageToAppServiceAsync(message);

            string libraryInstallerResultPath = string.Empty;
            if (response == null)
            {
                return libraryInstallerResultPath;
            }

            Logger.Log(Logger.LogSeverity.Info, $"GetLibraryInstallerPath command response status is {response.Status}");
            if (response.Status == AppServiceResponseStatus.Success)
            {
                // A reply without a "Path" key is skipped.
                if (response.Message.ContainsKey("Path") && response.Message["Path"] != null)
                {
                    string newLibraryPath = response.Message["Path"] as string;
                    if (newLibraryPath != null)
                    {
                        Logger.Log(Logger.LogSeverity.Info, $"VersaAIPlusPackageChecker installerPackagePath: {newLibraryPath}");
                        if (!string.IsNullOrEmpty(newLibraryPath))
                        {
                            var newLibraryVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(newLibraryPath);
                            AppVersion newLibraryVersion = new AppVersion(new System.Version(newLibraryVersionInfo.FileMajorPart, newLibraryVersionInfo.FileMinorPart, newLibraryVersionInfo.FileBuildPart, newLibraryVersionInfo.FilePrivatePart));
                            Logger.Log(Logger.LogSeverity.Info, $"newLibraryPath version:{newLibraryVersion}");

                            AppVersion oldLibraryVersion = LibraryVersionUtil.GetLibraryVersion();
                            Logger.Log(Logger.LogSeverity.Info, $"oldLiraryPath version:{oldLibraryVersion}");
                            // If AppVersion's greater-than comparison is false, the path stays
                            // empty and the method ends after the first command.
                            if (newLibraryVersion > oldLibraryVersion)
                            {
                                libraryInstallerResultPath = newLibraryPath;
                            }
                        }
                    }
                }
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Info, "GetLibraryInstallerPath command response failed");
            }

            // An empty result here covers a failed reply, a missing or empty path, and an
            // installer that is not newer; the connection is released before returning.
            if (string.IsNullOrEmpty(libraryInstallerResultPath))
            {
                updateService.Dispose();
                updateService = null;
                return libraryInstallerResultPath;
            }

            //extract library installer
            message.Clear();
            // The ValueSet is reused, so the Clear above removes the old Command entry first,
            // because the dictionary rejects Add on an existing key.
            message.Add("Command", "ExtractLibraryInstaller");
            response = await SendMessageToAppServiceAsync(message);

            // Reset so that only the second command's reply decides the result; the path checked
            // in the first step is not returned.
            libraryInstallerResultPath = string.Empty;
            if (response == null)
            {
                return libraryInstallerResultPath;
            }

            Logger.Log(Logger.LogSeverity.Info, $"ExtractLibraryInstaller command response status is {response.Status}");
            if (response.Status == AppServiceResponseStatus.Success)
            {
                if (response.Message.ContainsKey("Path") && response.Message["Path"] != null)
                {
                    string installerPath = response.Message["Path"] as string;
                    if (installerPath != null)
                    {
                        Logger.Log(Logger.LogSeverity.Info, $"VersaAIPlusPackageChecker installerPath: {installerPath}");
                        libraryInstallerResultPath = installerPath;
                    }
                }
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Info, "ExtractLibraryInstaller command response failed");
            }

            updateService.Dispose();
            updateService = null;

            return libraryInstallerResultPath;
        }

        /// <summary>
        /// Completes a TaskCompletionSource from the operation's Completed handler. A completed
        /// operation gives its status, an error faults the task with the operation's error code,
        /// and a cancel cancels it, which HandleLibraryInstallerAsync maps to Unknown.
        /// </summary>
        private Task<AppServiceConnectionStatus> OpenAppServiceAsync()
        {
            if (updateService == null)
            {
                return Task.FromResult(AppServiceConnectionStatus.Unknown);
            }

            var openAsyncOp = updateService.OpenAsync();
            var tcs = new TaskCompletionSource<AppServiceConnectionStatus>();

            openAsyncOp.Completed = (asyncInfo, asyncStatus) =>
            {
                switch (asyncStatus)
                {
                    case Windows.Foundation.AsyncStatus.Completed:
                        tcs.SetResult(asyncInfo.GetResults());
                        break;

                    case Windows.Foundation.AsyncStatus.Error:
                        tcs.SetException(asyncInfo.ErrorCode);
                        break;

                    case Windows.Foundation.AsyncStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                }
            };
            return tcs.Task;
        }

        /// <summary>
        /// Uses the same Task wrapping for SendMessageAsync; its faults and cancellations are not
        /// caught by HandleLibraryInstallerAsync and propagate out of it.
        /// </summary>
        private Task<AppServiceResponse> SendMessageToAppServiceAsync(ValueSet message)
        {
            if (updateService == null)
            {
                return Task.FromResult<AppServiceResponse>(null);
            }

            var sendMessageAsyncOp = updateService.SendMessageAsync(message);
            var tcs = new TaskCompletionSource<AppServiceResponse>();

            sendMessageAsyncOp.Completed = (asyncInfo, asyncStatus) =>
            {
                switch (asyncStatus)
                {
                    case Windows.Foundation.AsyncStatus.Completed:
                        tcs.SetResult(asyncInfo.GetResults());
                        break;

                    case Windows.Foundation.AsyncStatus.Error:
                        tcs.SetException(asyncInfo.ErrorCode);
                        break;

                    case Windows.Foundation.AsyncStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                }
            };
            return tcs.Task;
        }
    }
}
