/*
 * Answers a fixed set of app-information queries and commands that clients send over IPC, by
 * registering one handler per request type on the shared IPCBroker singleton. Initialize must run
 * before any of these requests can be answered, since nothing else in this class registers the
 * handlers. Every handler follows the same two-stage shape: first it builds the response and sets
 * its payload and error code inside one try block, then it sends that response inside a second try
 * block. Splitting the stages keeps a failure while working out the answer separate from a failure
 * while delivering it, and neither stage lets an exception leave the async void handler.
 */
using System;
using Microsoft.Win32;
using VersaAIPlusBackground.Utils;
using BelroVan.IPC;
using BelroVan.IPC.Protocol.AppInfo;
using BelroVan.Util;
using VersaAIPlusLog;

namespace VersaAIPlusBackground.Core
{
    /// <summary>
    /// Answers app-information requests arriving over IPC; every handler replies exactly once,
    /// either with a JSON or text payload and a success code, or with ErrorUnknown.
    /// </summary>
    public class AppInfoBroker
    {
        /// <summary>
        /// The constructor is private, so the static Instance property holds the only instance.
        /// </summary>
        private AppInfoBroker() { }
        /// <summary>
        /// Registers eight request types, each mapped to one handler below; it always returns 0
        /// because no step here reports a failure code.
        /// </summary>
        public int Initialize()
        {
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.GetLibraryInfo,
                GetLibraryInfoHandler);
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.GetAppAvailability,
                GetAppAvailabilityHandler);
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.GetDranovioSupportInstallState,
                GetDranovioSupportInstallStateHandler);
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.CloseChildProcess,
                CloseChildProcessHandler);
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.GetPCSettingTool2InstallState,
                GetPCSettingTool2InstallStateHandler);
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.GetPCSettingTool3InstallState,
                GetPCSettingTool3InstallStateHandler);
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.GetLogXmlFileEnabled,
                GetLogXmlFileEnabledHandler);
            IPCBroker.Instance.RegisterHandler(
                IPCRequestType.SetLogXmlFileEnabled,
                SetLogXmlFileEnabledHandler);
            return 0;
        }

        /// <summary>
        /// Created once by the static initializer, so every caller of Instance shares the same
        /// handler registrations.
        /// </summary>
        public static AppInfoBroker Instance { get; } = new AppInfoBroker();

        /// <summary>
        /// The handler is async void, so the broker cannot await it or see its exceptions; the two
        /// catch blocks are the only place those exceptions are handled.
        /// </summary>
        private async void GetLogXmlFileEnabledHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                // bool.ToString yields "True" or "False", which is exactly what
                // SetLogXmlFileEnabledHandler's bool.Parse accepts, so a client can send this
                // payload straight back.
                response.Payload = LogXmlFileUtil.GetLogXmlFileEnabled().ToString();
                response.Error = IPCError.NoError;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                // If the getter throws, the payload is never assigned, and the client receives the
                // generated response carrying only ErrorUnknown.
                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                // A failed send is only logged and never retried, so the client receives no reply
                // for this request.
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void SetLogXmlFileEnabledHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                // whitespace; null, empty or any other text throws, the setting is left unchanged
                // and the caller gets ErrorUnknown.
                LogXmlFileUtil.SetLogXmlFileEnabled(bool.Parse(ipcRequest.Payload));
                // The payload "True" only confirms that the setter returned without throwing; on
                // failure the payload is not assigned and only the error code signals the problem.
                response.Payload = true.ToString();
                response.Error = IPCError.NoError;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void GetLibraryInfoHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                var getLibraryInfoResponse = new GetLibraryInfoResponse();
                // Both helper calls run before any payload is set, so if the version lookup throws
                // after the install check succeeded, the client gets ErrorUnknown and no partial
                // JSON.
                getLibraryInfoResponse.IsInstalled = LibraryHelper.IsLAVIEAIPlusLibraryInstalled();
                getLibraryInfoResponse.Version = LibraryHelper.GetLAVIEAIPlusLibraryVersion();
                // The payload is set only after the whole object is filled, so a serialization
                // failure also leaves the payload unassigned.
                response.Payload = JsonConverter.ToJson(getLibraryInfoResponse);

                response.Error = IPCError.NoError;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void GetAppAvailabilityHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                // RegistryKey.OpenSubKey returns null rather than throwing when the key is
                // missing, so an absent key is a normal "not available" answer. The key is opened
                // read-only, and the using block disposes it even though only its presence is
                // tested.
                using (var registryKey = Registry.LocalMachine.OpenSubKey(
                    BelroVan.Defines.AppInfo.AppRegistryRootPath))
                {
                    var getAppAvailabilityResponse = new GetAppAvailabilityResponse
                    {
                        IsAppAvailableOnCurrentDevice = (registryKey != null)
                    };
                    response.Payload = JsonConverter.ToJson(getAppAvailabilityResponse);

                    response.Error = IPCError.NoError;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                // Reaching this branch means the registry lookup itself threw, for example when
                // access is denied, which is a different outcome from an absent key.
                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void GetDranovioSupportInstallStateHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                var getInstallStateResponse = new GetDRANOVIOSupportInstallStateResponse();

                // The package family name comes from a shared constant, so changing it also
                // changes which package this handler reports on.
                getInstallStateResponse.IsInstalled =
                    AppStateHelper.IsAppInstalled(BelroVan.Defines.Settings.DranovioSupportPackageFamilyName);

                response.Payload = JsonConverter.ToJson(getInstallStateResponse);

                response.Error = IPCError.NoError;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void GetPCSettingTool2InstallStateHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                // The Tool2 and Tool3 handlers share this response type and differ only in the
                // package family name they pass to AppStateHelper.
                var getInstallStateResponse = new GetPCSettingToolInstallStateResponse();

                getInstallStateResponse.IsInstalled =
                    AppStateHelper.IsAppInstalled(BelroVan.Defines.Settings.PCSettingTool2PackageFamilyName);

                response.Payload = JsonConverter.ToJson(getInstallStateResponse);

                response.Error = IPCError.NoError;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void GetPCSettingTool3InstallStateHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                var getInstallStateResponse = new GetPCSettingToolInstallStateResponse();

                // The same shape as the Tool2 handler, with the Tool3 package family name swapped
                // in.
                getInstallStateResponse.IsInstalled =
                    AppStateHelper.IsAppInstalled(BelroVan.Defines.Settings.PCSettingTool3PackageFamilyName);

                response.Payload = JsonConverter.ToJson(getInstallStateResponse);

                response.Error = IPCError.NoError;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }

        private async void CloseChildProcessHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                // A payload that does not deserialize, or deserializes to null, makes the next
                // line throw and the request fails with ErrorUnknown.
                var requestPayload = JsonConverter.FromJson<CloseChildProcessRequest>(ipcRequest.Payload);

                // Both arguments come straight from the client's JSON, and a successful call sets
                // no payload, so the client learns the outcome only from the error code.
                ProcessUtil.CloseChildProcess(requestPayload.ParentProcessId, requestPayload.ChildProcessName);

                // NoError is set only if CloseChildProcess returns normally; any exception it
                // raises is mapped to ErrorUnknown by the catch below.
                response.Error = IPCError.NoError;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");

                response.Error = IPCError.ErrorUnknown;
            }

            try
            {
                // The response is sent even when the close attempt failed, so the client always
                // gets a reply unless the send itself throws.
                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Info, "method end");
        }
    }
}
