/*
 * Frames packets on a stream. send writes a packet's bytes; recv reads a fixed-length header,
 * checks the body length it announces, then reads exactly that many body bytes. Reads loop until
 * the requested count arrives, so a short read from the pipe does not split a packet.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using VersaAIPlusLog;

namespace BelroVan.IPC.NamedPipe
{
    public class PipeCommon
    {
        public static async Task<int> send(Stream stream, PipePacket sendData)
        {
            if (stream == null || sendData == null)
            {
                return -1;
            }

            await write(stream, sendData.ToBytes());

            return 0;
        }

        public static async Task<PipePacket> recv(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            var headerBuf = await read(stream, Defines.HeaderLength);
            if (headerBuf == null)
            {
                return null;
            }

            var pktHeader = PipePacketHeader.FromBytes(headerBuf);
            // Caps the body at 8184 bytes so a corrupt length cannot drive a huge read. An
            // unsupported header version throws from FromBytes and is not caught here.
            if (pktHeader.BodyLength > Defines.MaxBodyLength)
            {
                Logger.Log(Logger.LogSeverity.Exp, string.Format("Packet body length {0} exceeds {1}", pktHeader.BodyLength, Defines.MaxBodyLength));
                return null;
            }
            PipePacket recvData = new PipePacket(pktHeader);
            if (pktHeader.BodyLength > 0)
            {
                recvData.Body = await read(stream, pktHeader.BodyLength);
                if (recvData.Body == null)
                {
                    return null;
                }
            }
            else
            {
                // A zero-length body becomes an empty array, so a returned packet never has a null
                // Body.
                recvData.Body = new byte[0];
            }
            return recvData;
        }

        private static async Task<int> write(Stream stream, byte[] buf)
        {
            if (stream == null || buf == null)
            {
                return -1;
            }

            int ret = 0;
            try
            {
                if (buf.Length > 0)
                {
                    await stream.WriteAsync(buf, 0, buf.Length);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
                ret = -1;
            }

            return ret;
        }

        private static async Task<byte[]> read(Stream stream, uint recvsize)
        {
            if (stream == null || recvsize < 0)
            {
                return null;
            }

            int bufsize = 1024;
            // The chunk size doubles while the request exceeds ten chunks, capped at 1 MiB. An
            // 8-byte header or a body of up to 10240 bytes uses 1024; a 20000-byte body gives
            // 2048.
            while (recvsize > bufsize * 10 && bufsize < (1024 * 1024))
            {
                bufsize *= 2;
            }

            byte[] buf = null;
            using (var mstream = new MemoryStream())
            {
                try
                {
                    uint totalsize = 0;
                    while ((recvsize - totalsize) > 0)
                    {
                        buf = new byte[bufsize];
                        int bsize = (int)(recvsize - totalsize);
                        if (bsize > buf.Length)
                        {
                            bsize = buf.Length;
                        }

                        var rsize = await stream.ReadAsync(buf, 0, bsize);
                        // Zero bytes means the peer closed the stream; the loop stops and the
                        // length check below rejects the partial data.
                        if (rsize <= 0)
                        {
                            break;
                        }
                        mstream.Write(buf, 0, rsize);
                        totalsize += (uint)rsize;
                    }

                    buf = mstream.ToArray();
                    // Anything other than exactly recvsize bytes returns null, so callers see
                    // either the whole field or nothing.
                    if (buf.Length != recvsize)
                    {
                        buf = null;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e, "method exception");
                    buf = null;
                }
            }
            return buf;
        }
    }
}
