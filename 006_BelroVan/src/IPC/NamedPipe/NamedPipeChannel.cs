/*
 * Implements a channel to one remote app as a pair of named pipes: a server pipe this process
 * listens on, and a client pipe it uses to connect to the peer's server. Status moves from None to
 * Stop on Initialize, to Running on Start, back to Stop on Stop, and to None on Finialize; sending
 * requires Running. Outgoing IPCMessages are JSON-encoded as UTF-8 into a request packet. Packets
 * the server receives are decoded and raised through MessageReceived before a success packet goes
 * back.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Security.AccessControl;
using VersaAIPlusLog;

namespace BelroVan.IPC.NamedPipe
{
    public class NamedPipeChannel : IIPCChannel
    {
        public event IPCMessageReceivedHandler MessageReceived;

        public PipeServer _pipeServer;
        public PipeClient _pipeClient;

        private ChannelState status = ChannelState.None;
        public ChannelState Status { get { return status; } }

        public string LocalAppId { get; set; }

        public string RemoteAppId { get; set; }

        public NamedPipeChannel()
        {

        }

        public int Initialize(string localAppId, string remoteAppId, bool isPipeSecurityEnable = true)
        {
            // Tearing down first lets Initialize be called again on a live channel, and it leaves
            // status None, which is the state a failed initialization returns in.
            this.Finialize();
            LocalAppId = localAppId;
            RemoteAppId = remoteAppId;

            // generate pipe name
            var serverPipeName = Utils.GeneratePipeName(localAppId, remoteAppId);
            // The arguments are swapped relative to the server name, so a peer initialized with
            // the two ids reversed listens on the name this client connects to.
            var clientPipeName = Utils.GeneratePipeName(remoteAppId, localAppId);

            // create pipe server
            _pipeServer = new PipeServer();
            if (_pipeServer.Initialize(serverPipeName, isPipeSecurityEnable) < 0)
            {
                return -1;
            }
            _pipeServer.RequestReceived += _pipeServer_RequestReceived;

            //create pipe client
            _pipeClient = new PipeClient();
            if (_pipeClient.Initialize(clientPipeName) < 0)
            {
                return -1;
            }

            // Both pipes are set up, but the server is not listening yet; Start must follow before
            // any sends are accepted.
            this.status = ChannelState.Stop;
            return 0;
        }

        public void Finialize()
        {
            this.Stop();
            if (_pipeServer != null)
            {
                _pipeServer.RequestReceived -= _pipeServer_RequestReceived;
                _pipeServer.Dispose();
                _pipeServer = null;
            }

            if (_pipeClient != null)
            {
                _pipeClient.Finialize();
                _pipeClient = null;
            }
            this.status = ChannelState.None;
        }

        public int Start()
        {
            Logger.Log(Logger.LogSeverity.Info, "start begin");
            if (this.status == ChannelState.None)
            {
                Logger.Log(Logger.LogSeverity.Info, "start end -1");
                return -1;
            }

            // Starting a channel that is already running does nothing and returns 0.
            if (this.status != ChannelState.Running)
            {
                if (_pipeServer != null)
                {
                    if (_pipeServer.Start() < 0)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "start  fail");
                        this.status = ChannelState.Stop;
                        return -1;
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Info, "start success");
                        this.status = ChannelState.Running;
                    }
                }
            }
            Logger.Log(Logger.LogSeverity.Info, "start end");
            return 0;
        }

        public int Stop()
        {
            Logger.Log(Logger.LogSeverity.Info, "stop begin");
            if (this.status == ChannelState.None)
            {
                Logger.Log(Logger.LogSeverity.Info, "stop end -1");
                return -1;
            }

            // Stopping a channel that is already stopped does nothing and returns 0; only the None
            // state is rejected with -1.
            if (this.status != ChannelState.Stop)
            {
                if (_pipeServer != null)
                {
                    _pipeServer.Stop();
                }
                this.status = ChannelState.Stop;
            }
            Logger.Log(Logger.LogSeverity.Info, "stop end");
            return 0;
        }

        /// <summary>
        /// Returns true only when the peer's pipe server answered with a Success status. Connection
        /// failures, transport errors and Fail packets all give false, but a null message or a
        /// channel that is not Running throws.
        /// </summary>
        public async Task<bool> SendMessageAsync(IPCMessage ipcMessage)
        {
            if (ipcMessage == null)
            {
                throw new ArgumentException("Invalid message");
            }

            if (this.status != ChannelState.Running)
            {
                throw new Exception("Channel not ready");
            }
            bool result = false;
            try 
            { 
                var requestPacket = PipePacket.GenerateRequestPacket(Encoding.UTF8.GetBytes(Util.JsonConverter.ToJson(ipcMessage)));
                var responsePacket = await _pipeClient.SendRequestAsync(requestPacket);
                if (responsePacket != null && responsePacket.Header.Status == ResponseStatus.Success)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
            return result;
        }

        /// <summary>
        /// Answers every request with Success, including empty bodies and bodies that do not parse
        /// into an IPCMessage, so the sender's delivery check passes whenever the packet arrived.
        /// </summary>
        private PipePacket _pipeServer_RequestReceived(PipePacket request)
        {
            if (request == null || request.Body == null || request.Body.Length == 0)
            {
                return PipePacket.GenerateResponsePacket(ResponseStatus.Success);
            }

            var ipcMessage = Util.JsonConverter.FromJson<IPCMessage>(Encoding.UTF8.GetString(request.Body));
            if (ipcMessage != null)
            {
                Logger.Log(Logger.LogSeverity.Info, "receive message");
                // Subscribers run synchronously here, before the acknowledgement packet is built
                // and returned to the sender.
                OnMessageReceived(ipcMessage);
            }

            return PipePacket.GenerateResponsePacket(ResponseStatus.Success);
        }

        private void OnMessageReceived(IPCMessage ipcMessage)
        {
            MessageReceived?.Invoke(this, ipcMessage);
        }
    }
}
