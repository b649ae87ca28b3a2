/*
 * LibrarySilentUpgrade (0) is the only event kind; handlers also receive the channel.
 */
namespace BelroVan.IPC
{
    public enum IPCEventType
    {
        LibrarySilentUpgrade = 0
    }

    public delegate void IPCEventHandler(IIPCChannel channel, IPCEvent ipcEvent);
}
