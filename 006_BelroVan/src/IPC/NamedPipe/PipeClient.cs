/*
 * Sends one request packet per call to a named pipe on the local machine and reads back one
 * response packet, opening and disposing a fresh connection each time. Initialize stores the pipe
 * name and Finialize clears it; sending after that throws.
 */
using System;
using System.Threading.Tasks;
using System.IO.Pipes;
using VersaAIPlusLog;

namespace BelroVan.IPC.NamedPipe
{
    public class PipeClient
    {
        private string _pipeName;

        public int Initialize(string pipeName)
        {
            if (string.IsNullOrEmpty(pipeName))
            {
                throw new ArgumentException("Invalid pipe name");
            }
            _pipeName = pipeName;
            return 0;
        }

        public void Finialize()
        {
            _pipeName = string.Empty;
        }

        public async Task<PipePacket> SendRequestAsync(PipePacket request)
        {
            if (string.IsNullOrWhiteSpace(_pipeName))
            {
                throw new Exception("Pipe client has not been initialized yet.");
            }

            if (request == null)
            {
                throw new ArgumentException("Invalid request");
            }

            // This preset Fail packet is what the caller gets when the connection times out or any
            // step throws; an unreadable reply instead yields null from recv.
            PipePacket response = PipePacket.GenerateResponsePacket(ResponseStatus.Fail);

            using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(
                ".",
                _pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous))
            {
                try
                {
                    // Waits up to 1000 ms for the peer's server; a timeout throws and is caught
                    // below.
                    pipeStream.Connect(1000);
                    if (pipeStream.IsConnected)
                    {
                        if (await PipeCommon.send(pipeStream, request) >= 0)
                        {
                            response = await PipeCommon.recv(pipeStream);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e, "method exception");
                }
            }

            return response;
        }
    }
}
