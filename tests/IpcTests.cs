/*
 * Joins two named-pipe channels into this process's IPCBroker so a request sent to TestB is
 * handled by the background app's brokers and answered back to TestA, then tests the broker and
 * pipe layer directly. JoinChannels runs the setup once for all test classes, guarded by a lock
 * and a flag, and Request calls it before each send. Request waits up to 20 seconds and checks
 * that the response carries the request's MsgId. The other tests cover an unsupported request
 * type, a peer that never answers, a pipe server disposed right after a request, and the body
 * length limit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BelroVan.IPC;
using BelroVan.IPC.NamedPipe;
using BelroVan.IPC.Protocol.AppInfo;
using BelroVan.Util;
using Microsoft.Win32;
using VersaAIPlusBackground.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Two channels joined to the process's IPCBroker, each the other's peer, as two programs
    /// join theirs: TestB plays the background app (its brokers initialized as App does), TestA
    /// the store app.
    /// </summary>
    [Collection("Machine")]
    public class IpcTests
    {
        /// <summary>
        /// Shared by every class that calls JoinChannels; the flag makes later calls return at
        /// once.
        /// </summary>
        private static readonly object _setupLock = new object();
        private static bool _joined;

        internal static void JoinChannels()
        {
            lock (_setupLock)
            {
                if (_joined)
                {
                    return;
                }
                // Each pair is (own id, peer id), so one channel serves each side.
                foreach (var ids in new[] { new[] { "TestA", "TestB" }, new[] { "TestB", "TestA" } })
                {
                    var channel = new NamedPipeChannel();
                    // Initialize and Start return 0 on success.
                    Assert.Equal(0, channel.Initialize(ids[0], ids[1], false));
                    Assert.Equal(0, channel.Start());
                    IPCBroker.Instance.AddChannel(channel);
                }
                // Handlers are registered once, after both channels exist.
                AppInfoBroker.Instance.Initialize();
                DeviceInfoBroker.Instance.Initialize();
                InputSimulator.Instance.Initialize();
                LibraryInstallBroker.Instance.Initialize();
                OpenLocalFile.Instance.Initialize();
                ProcessBroker.Instance.Initialize();
                // The library checker's handler takes the install event, as in that program.
                VersaAIPlusLibraryChecker.Broker.UpdateBroker.Instance.Initialize();
                _joined = true;
            }
        }

        internal static async Task<IPCResponse> Request(IPCRequestType type, string payload)
        {
            JoinChannels();
            var request = new IPCRequest(type, payload);
            // A 20 second cancellation keeps a lost reply from hanging the test.
            var response = await IPCBroker.Instance.SendRequestAsync("TestB", request, new CancellationTokenSource(20000).Token);
            Assert.Equal(request.MsgId, response.MsgId);
            return response;
        }

        [Fact]
        public async Task LibraryInfoIsAnsweredWithTheRequestsId()
        {
            // A DisplayVersion under the uninstall key makes the library read as installed with
            // that version.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + LibraryVersionUtil.LibraryUninstallKeyPath, "DisplayVersion", "2.1.0.5");
            try
            {
                var response = await Request(IPCRequestType.GetLibraryInfo, "");
                Assert.Equal(IPCError.NoError, response.Error);
                var info = response.Payload.FromJson<GetLibraryInfoResponse>();
                Assert.True(info.IsInstalled);
                Assert.Equal("2.1.0.5", info.Version);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(LibraryVersionUtil.LibraryUninstallKeyPath, false);
            }
        }

        [Fact]
        public async Task UnregisteredRequestIsUnsupported()
        {
            // StartMonitor has no handler among the brokers registered in JoinChannels, so the
            // broker answers ErrorUnsupport.
            Assert.Equal(IPCError.ErrorUnsupport, (await Request(IPCRequestType.StartMonitor, "")).Error);
        }

        [Fact]
        public async Task CancelledWaitIsTimeout()
        {
            JoinChannels();
            // TestC's pipe acknowledges every message and answers none.
            using (var server = new PipeServer())
            {
                // Each packet is acknowledged with Success, but no response message ever follows.
                server.RequestReceived += packet => PipePacket.GenerateResponsePacket(ResponseStatus.Success);
                // The server listens on the name Utils.GeneratePipeName gives for TestC and TestA,
                // which the channel made next with ids TestA and TestC is expected to reach.
                Assert.Equal(0, server.Initialize(Utils.GeneratePipeName("TestC", "TestA"), false));
                var channel = new NamedPipeChannel();
                channel.Initialize("TestA", "TestC", false);
                channel.Start();
                IPCBroker.Instance.AddChannel(channel);
                var request = new IPCRequest(IPCRequestType.GetLibraryInfo, "");
                // After 500 ms the cancelled wait comes back as a response with ErrorTimeout and
                // the request's MsgId, not as an exception.
                var response = await IPCBroker.Instance.SendRequestAsync("TestC", request, new CancellationTokenSource(500).Token);
                Assert.Equal(request.MsgId, response.MsgId);
                Assert.Equal(IPCError.ErrorTimeout, response.Error);
            }
        }

        [Fact]
        public async Task ServerDisposedRightAfterARequestLeavesTheProcessRunning()
        {
            // A wait begun on the closed pipe would throw from the callback and end the process.
            for (int i = 0; i < 100; i++)
            {
                using (var server = new PipeServer())
                {
                    server.RequestReceived += packet => PipePacket.GenerateResponsePacket(ResponseStatus.Success);
                    Assert.Equal(0, server.Initialize("DisposeRace" + i, false));
                    var client = new PipeClient();
                    client.Initialize("DisposeRace" + i);
                    await client.SendRequestAsync(PipePacket.GenerateRequestPacket(new byte[] { 1 }));
                }
            }
            // Leaves time for late pipe callbacks to run; the test passes if the process is still
            // alive.
            await Task.Delay(500);
        }

        [Fact]
        public async Task OversizedBodyIsRefused()
        {
            // A body one byte over MaxBodyLength makes recv return null, while a body of exactly
            // MaxBodyLength is read in full.
            var packet = PipePacket.GenerateRequestPacket(new byte[Defines.MaxBodyLength + 1]);
            var stream = new System.IO.MemoryStream(packet.ToBytes());
            Assert.Null(await PipeCommon.recv(stream));
            stream = new System.IO.MemoryStream(PipePacket.GenerateRequestPacket(new byte[Defines.MaxBodyLength]).ToBytes());
            Assert.Equal(Defines.MaxBodyLength, (uint)(await PipeCommon.recv(stream)).Body.Length);
        }
    }
}
