/*
 * Converts the 8-byte pipe packet header to and from bytes. Bytes 0 to 3 hold the version, a
 * reserved byte, the packet type and the response status, and bytes 4 to 7 hold the body length as
 * a uint.
 */
using System;

namespace BelroVan.IPC.NamedPipe
{
    public class PipePacketHeader
    {
        public byte Version { get; set; }
        public byte Reserve { get; set; }
        public PacketType Type { get; set; }
        public ResponseStatus Status { get; set; }
        public uint BodyLength { get; set; }

        public byte[] ToBytes()
        {
            var bytes = new byte[Defines.HeaderLength];
            bytes[0] = this.Version;
            bytes[1] = this.Reserve;
            bytes[2] = (byte)this.Type;
            bytes[3] = (byte)this.Status;

            // BitConverter uses host byte order; on a little-endian machine, a length of 300 is
            // written as 2C 01 00 00.
            Array.Copy(BitConverter.GetBytes(this.BodyLength), 0, bytes, sizeof(byte) * 4, sizeof(uint));

            return bytes;
        }

        public static PipePacketHeader FromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            else if (bytes.Length < Defines.HeaderLength)
            {
                throw new ArgumentException(string.Format("The length of input should be {0}", Defines.HeaderLength));
            }

            else if (bytes[0] != Defines.PacketVersion)
            {
                throw new ArgumentException("Unsupport version");
            }

            // Longer inputs are accepted and only their first 8 bytes are read. The type and
            // status bytes are cast without checking that they name declared enum values.
            var packetHeader = new PipePacketHeader();
            packetHeader.Version = bytes[0];
            packetHeader.Reserve = bytes[1];
            packetHeader.Type = (PacketType)bytes[2];
            packetHeader.Status = (ResponseStatus)bytes[3];
            packetHeader.BodyLength = BitConverter.ToUInt32(bytes, sizeof(byte)* 4);
            return packetHeader;
        }
    }
}
