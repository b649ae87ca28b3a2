/*
 * Fixes pipe framing sizes: an 8-byte header of four single bytes plus a uint length, and
 * 8192-byte packets, which leaves at most 8184 body bytes.
 */
namespace BelroVan.IPC.NamedPipe
{
    public class Defines
    {
        public static readonly uint HeaderLength = sizeof(byte) + sizeof(byte) + sizeof(byte) + sizeof(byte) + sizeof(uint);
        public static readonly uint MaxPacketLength = 8192;
        public static readonly uint MaxBodyLength = MaxPacketLength - HeaderLength;

        public static readonly byte PacketVersion = 1;
        public Defines()
        {

        }
    }
}
