/*
 * Answers IsProcessExistsByName requests over IPC. The handler that Initialize registers passes
 * the request payload to ProcessUtils as the process name and replies with the result as text, or
 * with ErrorUnknown if the lookup throws.
 */
using System;
using BelroVan.IPC;
using BelroVan.Util;
using VersaAIPlusLog;

namespace VersaAIPlusBackground.Core
{
    public class ProcessBroker
    {
        public static ProcessBroker Instance { get; } = new ProcessBroker();

        private ProcessBroker()
        {

        }

        public int Initialize()
        {
            IPCBroker.Instance.RegisterHandler(IPCRequestType.IsProcessExistsByName, IsProcessExistsByNameHandler);

            return 0;
        }

        private async void IsProcessExistsByNameHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Debug, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                try
                {
                    // The payload is passed through unchanged, with no JSON decoding.
                    var result = ProcessUtils.IsProcessExistsByName(ipcRequest.Payload);
                    // The reply payload is the result's ToString text rather than JSON; if the
                    // lookup throws, no payload is set here and only the error code changes.
                    response.Payload = result.ToString();
                    response.Error = IPCError.NoError;
                }
                catch (Exception e)
                {
                    Logger.Log(e, "method exception");
                    response.Error = IPCError.ErrorUnknown;
                }

                await IPCBroker.Instance.SendResponseAsync(channel, response);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }

            Logger.Log(Logger.LogSeverity.Debug, "method end");
        }
    }
}
