using System.Threading.Tasks;

namespace BelroVan.IPC
{
	/// <summary>
	/// Used to receive and send messages from the IPCChannelListener 
	/// </summary>
	public interface IIPCChannel
    {
        // these id is for IPCMessage.SenderId and ReceiverId

        /// <summary>
        /// channel owner app id, e.g. VersaAIPlus to PCInfo
        /// </summary>
        string LocalAppId { get; set; }
		
        /// <summary>
        /// channel peer app id
        /// </summary>
        string RemoteAppId { get; set; }

        /// <summary>
        /// Sends a IPC message. 
        /// </summary>
        Task<bool> SendMessageAsync(IPCMessage ipcMessage);

        /// <summary>
        /// Receives IPC messages.
        /// </summary>
        event IPCMessageReceivedHandler MessageReceived;
    }

    /// <summary>
    /// Raised for each message received on a channel. The channel argument identifies which peer
    /// sent it.
    /// </summary>
    public delegate void IPCMessageReceivedHandler(IIPCChannel channel, IPCMessage ipcMessage) ;
    /// <summary>
    /// Receives the channel that closed, so one handler can serve several channels.
    /// </summary>
    public delegate void IPCChannelClosedHandler(IIPCChannel channel);
}
