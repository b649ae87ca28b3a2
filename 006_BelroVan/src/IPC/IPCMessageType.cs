/*
 * Lists message kinds, numbered implicitly from Request = 0 to Info = 4.
 */
namespace BelroVan.IPC
{
    public enum IPCMessageType
    {
        Request = 0,
        Response,
        Event,
        HeartBeat,
        Info
    }
}
