/*
 * Answers OpenLocalHtmlFile requests over IPC. Initialize registers the handler with IPCBroker,
 * and each request asks OpenLocalFileHelper to open the local HTML file. The reply carries a JSON
 * Success payload with NoError, or ErrorUnknown if opening throws.
 */
using System;
using VersaAIPlusBackground.Utils;
using BelroVan.IPC;
using BelroVan.Util;
using VersaAIPlusLog;

namespace VersaAIPlusBackground.Core
{
    public class OpenLocalFile
    {
        /// <summary>
        /// Shared single instance; the private constructor keeps other code from creating another.
        /// </summary>
        public static OpenLocalFile Instance { get; } = new OpenLocalFile();

        private OpenLocalFile()
        {
        }

        public int Initialize()
        {
            IPCBroker.Instance.RegisterHandler(IPCRequestType.OpenLocalHtmlFile, OpenLocalHtmlFileHandler);

            return 0;
        }

        /// <summary>
        /// The request payload is not read; the request is used only to build the matching
        /// response. A send failure is caught by the outer try and logged, so nothing escapes this
        /// async void method.
        /// </summary>
        private async void OpenLocalHtmlFileHandler(IIPCChannel channel, IPCRequest ipcRequest)
        {
            Logger.Log(Logger.LogSeverity.Debug, "method begin");

            var response = IPCResponse.GenerateResponseForRequest(ipcRequest);

            try
            {
                // A failure to open the page is reported as ErrorUnknown, and the reply is still
                // sent below.
                try
                {
                    OpenLocalFileHelper.OpenLocalHtmlFile();
                    response.Payload = JsonConverter.ToJson("Success");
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
