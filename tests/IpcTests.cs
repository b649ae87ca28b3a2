using System;
using System.Threading;
using System.Threading.Tasks;
using BelroVan.IPC;
using BelroVan.IPC.NamedPipe;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Two channels joined to the process's IPCBroker, each the other's peer, as two programs
    /// join theirs.
    /// </summary>
    public class IpcTests
    {
        private static readonly object _setupLock = new object();
        private static bool _joined;

        internal static void JoinChannels(string localId, string remoteId)
        {
            lock (_setupLock)
            {
                if (_joined)
                {
                    return;
                }
                foreach (var ids in new[] { new[] { localId, remoteId }, new[] { remoteId, localId } })
                {
                    var channel = new NamedPipeChannel();
                    Assert.Equal(0, channel.Initialize(ids[0], ids[1], false));
                    Assert.Equal(0, channel.Start());
                    IPCBroker.Instance.AddChannel(channel);
                }
                IPCBroker.Instance.RegisterHandler(IPCRequestType.GetLibraryInfo, async (channel, request) =>
                {
                    var response = IPCResponse.GenerateResponseForRequest(request);
                    response.Payload = "echo:" + request.Payload;
                    await IPCBroker.Instance.SendResponseAsync(channel, response);
                });
                // The library checker's handler takes the event type, as in that program.
                VersaAIPlusLibraryChecker.Broker.UpdateBroker.Instance.Initialize();
                _joined = true;
            }
        }

        public IpcTests()
        {
            JoinChannels("TestA", "TestB");
        }

        [Fact]
        public async Task RequestIsAnsweredWithItsId()
        {
            var request = new IPCRequest(IPCRequestType.GetLibraryInfo, "ping");
            var response = await IPCBroker.Instance.SendRequestAsync("TestB", request, new CancellationTokenSource(10000).Token);
            Assert.Equal(request.MsgId, response.MsgId);
            Assert.Equal(IPCError.NoError, response.Error);
            Assert.Equal("echo:ping", response.Payload);
        }

        [Fact]
        public async Task UnregisteredRequestIsUnsupported()
        {
            var request = new IPCRequest(IPCRequestType.OpenLocalHtmlFile, "");
            var response = await IPCBroker.Instance.SendRequestAsync("TestB", request, new CancellationTokenSource(10000).Token);
            Assert.Equal(IPCError.ErrorUnsupport, response.Error);
        }

        [Fact]
        public async Task CancelledWaitIsTimeout()
        {
            // No handler answers on TestA's side of this type, but the send succeeds; the wait is
            // cut by the token.
            IPCBroker.Instance.RegisterHandler(IPCRequestType.GetAppAvailability, (channel, request) => { });
            var request = new IPCRequest(IPCRequestType.GetAppAvailability, "");
            var response = await IPCBroker.Instance.SendRequestAsync("TestB", request, new CancellationTokenSource(500).Token);
            Assert.Equal(request.MsgId, response.MsgId);
            Assert.Equal(IPCError.ErrorTimeout, response.Error);
        }

        [Fact]
        public async Task OversizedBodyIsRefused()
        {
            var packet = PipePacket.GenerateRequestPacket(new byte[Defines.MaxBodyLength + 1]);
            var stream = new System.IO.MemoryStream(packet.ToBytes());
            Assert.Null(await PipeCommon.recv(stream));
            stream = new System.IO.MemoryStream(PipePacket.GenerateRequestPacket(new byte[Defines.MaxBodyLength]).ToBytes());
            Assert.Equal(Defines.MaxBodyLength, (uint)(await PipeCommon.recv(stream)).Body.Length);
        }
    }
}
