/*
 * Marks a packet as a Request (0) or a Response (1).
 */
namespace BelroVan.IPC.NamedPipe
{
    public enum PacketType
    {
        Request = 0,
        Response,
    }
}
