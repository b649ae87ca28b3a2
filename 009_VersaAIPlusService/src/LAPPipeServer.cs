/*
 * Runs the service's named-pipe endpoint as one shared instance. Initialize creates the underlying
 * pipe server and subscribes to its requests, Start and Stop switch listening on and off, and
 * Finialize unsubscribes and disposes it. A ServerState field tracks this lifecycle and gates each
 * call, so Initialize must come before Start. An incoming packet is read as a JSON envelope whose
 * Base64 payload holds a JSON request. That request goes by type to a handler added through
 * RegisterHandler, and the handler's response is wrapped back the same way. A packet that cannot
 * be handled still gets a Success reply, only without a body.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BelroVan.IPC.NamedPipe;
using BelroVan.Util;
using BelroVan.IPC;
using VersaAIPlusLog;

namespace VersaAIPlusService
{
    public class LAPPipeServer
    {
        private PipeServer _pipeServer = null;

        /// <summary>
        /// None means no pipe server exists, Stop means one is created but not listening, and
        /// Running means its Start succeeded.
        /// </summary>
        public enum ServerState
        {
            None,
            Stop,
            Running
        }

        private ServerState status = ServerState.None;
        public ServerState Status { get { return status; } }

        /// <summary>
        /// Holds one handler per request type and is looked up for every incoming request.
        /// </summary>
        private Dictionary<IPCRequestType, LAPPipeRequestHandler> requestHandlers = new Dictionary<IPCRequestType, LAPPipeRequestHandler>();

        public static LAPPipeServer Instance { get; } = new LAPPipeServer();

        /// <summary>
        /// The private constructor leaves Instance as the only object, so every caller shares one
        /// pipe server and one handler table.
        /// </summary>
        private LAPPipeServer()
        {

        }

        /// <summary>
        /// Returns 0 on success and -1 when the pipe server cannot be set up. On failure the status
        /// stays None, because the leading Finialize reset it, so a later Start also returns -1.
        /// </summary>
        public int Initialize(string localPipeName,bool isPipeSecurityEnable = true)
        {
            // Calling Initialize again first tears down any previous pipe server before creating a
            // new one.
            Finialize();
            _pipeServer = new PipeServer();
            if (_pipeServer.Initialize(localPipeName, isPipeSecurityEnable) < 0)
            {
                return -1;
            }
            // The handler is attached only after a successful setup, and Finialize detaches it
            // before disposal.
            _pipeServer.RequestReceived += _pipeServer_RequestReceived;

            status = ServerState.Stop;
            return 0;
        }

        /// <summary>
        /// Stop runs first so a running server is halted before its handler is detached and it is
        /// disposed. Calling this while already None does no harm, because Stop just returns -1.
        /// </summary>
        public void Finialize()
        {
            Stop();

            if (_pipeServer != null)
            {
                _pipeServer.RequestReceived -= _pipeServer_RequestReceived;
                _pipeServer.Dispose();
                _pipeServer = null;
            }

            status = ServerState.None;
        }

        /// <summary>
        /// Returns -1 before Initialize or when the pipe server fails to start. A call while
        /// already Running does nothing and returns 0.
        /// </summary>
        public int Start()
        {
            Logger.Log(Logger.LogSeverity.Debug, "start begin");

            if (status == ServerState.None)
            {
                Logger.Log(Logger.LogSeverity.Debug, "start end -1");
                return -1;
            }

            if (status != ServerState.Running)
            {
                if(_pipeServer != null)
                {
                    if (_pipeServer.Start() < 0)
                    {
                        Logger.Log(Logger.LogSeverity.Debug, "start  fail");
                        status = ServerState.Stop;
                        return -1;
                    }
                    Logger.Log(Logger.LogSeverity.Debug, "start success");
                    status = ServerState.Running;
                }
            }

            Logger.Log(Logger.LogSeverity.Debug, "start end");
            return 0;
        }

        /// <summary>
        /// Returns -1 only before Initialize. A second Stop returns 0 without touching the pipe
        /// server.
        /// </summary>
        public int Stop()
        {
            Logger.Log(Logger.LogSeverity.Debug, "stop begin");

            if (status == ServerState.None)
            {
                Logger.Log(Logger.LogSeverity.Debug, "stop end -1");
                return -1;
            }

            if (status != ServerState.Stop)
            {
                if (_pipeServer != null)
                {
                    _pipeServer.Stop();
                }
                status = ServerState.Stop;
            }

            Logger.Log(Logger.LogSeverity.Debug, "stop end");
            return 0;
        }

        /// <summary>
        /// The first handler registered for a type wins, and later registrations for the same type
        /// are silently ignored.
        /// </summary>
        public void RegisterHandler(IPCRequestType requestType, LAPPipeRequestHandler handler)
        {
            if (!requestHandlers.ContainsKey(requestType))
            {
                requestHandlers.Add(requestType, handler);
            }
        }

        /// <summary>
        /// Decodes in layers: UTF-8 bytes become a JSON envelope, then, for request envelopes only,
        /// the Base64 payload becomes JSON text describing the request.
        /// </summary>
        private PipePacket _pipeServer_RequestReceived(PipePacket request)
        {
            // This default Success reply with no body is returned unchanged for an empty packet,
            // undecodable JSON, a non-request envelope, an unregistered request type or any
            // exception.
            PipePacket response = PipePacket.GenerateResponsePacket(ResponseStatus.Success, null);
            try
            {
                if (request != null && request.Body != null && request.Body.Length > 0)
                {
                    string json = Encoding.UTF8.GetString(request.Body);
                    IPCMessage message = JsonConverter.FromJson<IPCMessage>(json);
                    if (message != null)
                    {
                        Logger.Log(Logger.LogSeverity.Debug, "receive message");

                        if (message.MsgType == IPCMessageType.Request)
                        {
                            // Holds the JSON text decoded from the Base64 payload.
                            string base64 = Base64Converter.FromBase64(message.Payload);
                            IPCRequest ipcRequest = JsonConverter.FromJson<IPCRequest>(base64);
                            if (ipcRequest != null)
                            {
                                Logger.Log(Logger.LogSeverity.Debug, $"Receive request type:{ipcRequest.Type}");
                                if (requestHandlers.ContainsKey(ipcRequest.Type))
                                {
                                    // The handler receives this server and the parsed request. Its
                                    // response is serialized to JSON, Base64-encoded and wrapped
                                    // in a Response envelope, mirroring how the request arrived.
                                    IPCResponse ipcResponse = requestHandlers[ipcRequest.Type](this, ipcRequest);
                                    IPCMessage responseMessage = new IPCMessage(IPCMessageType.Response, Base64Converter.ToBase64(JsonConverter.ToJson(ipcResponse)));
                                    byte[] body = Encoding.UTF8.GetBytes(JsonConverter.ToJson(responseMessage));
                                    response = PipePacket.GenerateResponsePacket(ResponseStatus.Success, body);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions from decoding or from a handler are logged and swallowed, leaving the
                // default bodiless Success reply.
                Logger.Log(e, "method exception");
            }

            return response;
        }

    }
}
