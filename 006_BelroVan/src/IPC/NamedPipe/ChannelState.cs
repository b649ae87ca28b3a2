/*
 * Lists channel run states; an unset field defaults to None (0).
 */
namespace BelroVan.IPC.NamedPipe
{
    public enum ChannelState
    {
        None = 0,
        Stop,
        Running
    }
}
