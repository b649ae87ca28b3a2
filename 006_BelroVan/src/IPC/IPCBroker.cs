/*
 * Routes requests, responses and events between this process and remote apps over registered
 * channels, with one channel per remote app id. Outgoing objects are serialized to JSON,
 * Base64-encoded and wrapped in an IPCMessage of the matching type before the channel sends them.
 * SendRequestAsync parks a TaskCompletionSource in requestTasks under the request's MsgId. When a
 * Response message with that id later arrives through IpcChannel_MessageReceived, the source is
 * removed and completed, which resumes the waiting sender. Incoming requests and events go to the
 * handler registered for their type, but only from channels that were added through AddChannel.
 */
using BelroVan.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VersaAIPlusLog;

namespace BelroVan.IPC
{
    public class IPCBroker
    {
        /// <summary>
        /// Single shared broker; the private constructor makes this the only instance, so every
        /// channel and handler lives in one set of maps.
        /// </summary>
        public static IPCBroker Instance { get; } = new IPCBroker();
        private List<IIPCChannel> ipcChannels = new List<IIPCChannel>();
        private Dictionary<IPCRequestType, IPCRequestHandler> requestHandlers = new Dictionary<IPCRequestType, IPCRequestHandler>();
        private Dictionary<IPCEventType, IPCEventHandler> eventHandlers = new Dictionary<IPCEventType, IPCEventHandler>();
        /// <summary>
        /// Pending requests keyed by MsgId. The sending thread adds each entry, and either the
        /// receive path or the sender's finally block removes it, whichever runs first, which is
        /// why this map is concurrent.
        /// </summary>
        private ConcurrentDictionary<Guid, TaskCompletionSource<IPCResponse>> requestTasks = new ConcurrentDictionary<Guid, TaskCompletionSource<IPCResponse>>();

        private IPCBroker()
        {

        }

        public bool AddChannel(IIPCChannel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("Invalid channel");
            }
            // Channels are matched by RemoteAppId only. A second channel for an id already present
            // is rejected with false and never subscribed, so the first channel added keeps
            // receiving.
            if (ipcChannels.Find(x=> x.RemoteAppId == channel.RemoteAppId) == null)
            {
                // This subscription is what routes the channel's incoming messages into
                // IpcChannel_MessageReceived.
                channel.MessageReceived += IpcChannel_MessageReceived;
                ipcChannels.Add(channel);
                return true;
            }
            return false;
        }

        public void RegisterHandler(IPCRequestType requestType, IPCRequestHandler handler)
        {
            // The first handler registered for a type stays; later registrations for the same type
            // are ignored without error.
            if (!requestHandlers.ContainsKey(requestType))
            {
                requestHandlers.Add(requestType, handler);
            }
        }

        public void RegisterHandler(IPCEventType eventType, IPCEventHandler handler)
        {
            // The same first-wins rule applies to event handlers.
            if (!eventHandlers.ContainsKey(eventType))
            {
                eventHandlers.Add(eventType, handler);
            }
        }

        private IIPCChannel GetChannel(string remoteAppId)
        {
            return ipcChannels.Find(x=>x.RemoteAppId == remoteAppId);
        }

        /// <summary>
        /// Sends an empty heartbeat and reports whether the channel accepted it; for a named-pipe
        /// channel, that means the peer's pipe server answered with a success status. Send
        /// failures, including a channel that is not running, are logged and yield false, while an
        /// empty id or a missing channel still throws.
        /// </summary>
        public async Task<bool> IsChannelWorking(string remoteAppId)
        {
            if (string.IsNullOrEmpty(remoteAppId))
            {
                throw new ArgumentException("Invalid remote app id");
            }
            var channel = GetChannel(remoteAppId);
            if (channel == null)
            {
                throw new Exception("Channel not exist");
            }
            var result = false;
            try
            {
                var hbMsg = new IPCMessage(IPCMessageType.HeartBeat, "");
                result = await channel.SendMessageAsync(hbMsg);
                Logger.Log(Logger.LogSeverity.Info, string.Format("Is channel working:{0}", result));
            }
            catch(Exception e)
            {
                Logger.Log(e, "method exception");
            }
            return result;
        }

        /// <summary>
        /// Returns the peer's response, or null when the send is refused or an unexpected error
        /// occurs, or a generated ErrorTimeout response when the token is cancelled while waiting.
        /// </summary>
        public async Task<IPCResponse> SendRequestAsync(string remoteAppId, IPCRequest ipcRequest, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(remoteAppId))
            {
                throw new ArgumentException("Invalid remote app id");
            }
            if (ipcRequest == null)
            {
                throw new ArgumentException("Invalid request");
            }
            var channel = GetChannel(remoteAppId);
            if (channel == null)
            {
                throw new Exception("Channel not exist");
            }
            IPCResponse response = null;
            try
            {
                Logger.Log(Logger.LogSeverity.Info, string.Format("Send request id:{0}, type:{1}", ipcRequest.MsgId, ipcRequest.Type));
                var ipcMsg = new IPCMessage(IPCMessageType.Request, Base64Converter.ToBase64(JsonConverter.ToJson(ipcRequest)));
                var tcs = new TaskCompletionSource<IPCResponse>();
                // Registered before sending, so a response that arrives while SendMessageAsync is
                // still pending already finds its completion source.
                requestTasks.TryAdd(ipcRequest.MsgId, tcs);

                // If the send fails, the method returns null; the entry is removed in finally.
                if (await channel.SendMessageAsync(ipcMsg))
                {
                    // A successful send only confirms delivery. The real response comes later as a
                    // separate Response message, which completes tcs from
                    // IpcChannel_MessageReceived.
                    response = await tcs.Task.WithCancellation(cancellationToken);
                }
            }
            catch(OperationCanceledException oce)
            {
                Logger.Log(oce, "method timeout");
                // Cancellation is reported to the caller as a response generated for this request
                // with Error set to ErrorTimeout, rather than as an exception.
                response = IPCResponse.GenerateResponseForRequest(ipcRequest);
                response.Error = IPCError.ErrorTimeout;
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
            finally
            {
                // Removal here covers success, timeout and failure alike. A Response arriving
                // after this point finds no entry and is dropped by the receive handler.
                requestTasks.TryRemove(ipcRequest.MsgId, out _);
            }
            return response;
        }

        /// <summary>
        /// True means only that the channel accepted the message, since no reply is awaited for
        /// events.
        /// </summary>
        public async Task<bool> SendEventAsync(string remoteAppId, IPCEvent ipcEvent)
        {
            if (string.IsNullOrEmpty(remoteAppId))
            {
                throw new ArgumentException("Invalid remote app id");
            }
            if (ipcEvent == null)
            {
                throw new ArgumentException("Invalid response");
            }
            var channel = GetChannel(remoteAppId);
            if (channel == null)
            {
                throw new Exception("Channel not exist");
            }

            var result = false;
            try
            {
                Logger.Log(Logger.LogSeverity.Info, string.Format("Send event type:{0}", ipcEvent.Type));
                var ipcMsg = new IPCMessage(IPCMessageType.Event, Base64Converter.ToBase64(JsonConverter.ToJson(ipcEvent)));

                if (await channel.SendMessageAsync(ipcMsg))
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
            return result;
        }

        /// <summary>
        /// Looks up the channel by remote app id. The overload below takes the channel itself,
        /// which is how the receive handler replies on the channel a request came in on.
        /// </summary>
        public async Task<bool> SendResponseAsync(string remoteAppId, IPCResponse ipcResponse)
        {
            if (string.IsNullOrEmpty(remoteAppId))
            {
                throw new ArgumentException("Invalid remote app id");
            }
            if (ipcResponse == null)
            {
                throw new ArgumentException("Invalid response");
            }
            var channel = GetChannel(remoteAppId);
            if (channel == null)
            {
                throw new Exception("Channel not exist");
            }

            var result = false;
            try
            {
                Logger.Log(Logger.LogSeverity.Info, string.Format("Send response id:{0}, error:{1}", ipcResponse.MsgId, ipcResponse.Error));
                var ipcMsg = new IPCMessage(IPCMessageType.Response, Base64Converter.ToBase64(JsonConverter.ToJson(ipcResponse)));

                if (await channel.SendMessageAsync(ipcMsg))
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
            return result;
        }

        public async Task<bool> SendResponseAsync(IIPCChannel channel, IPCResponse ipcResponse)
        {
            if (ipcResponse == null)
            {
                throw new ArgumentException("Invalid response");
            }
            if (channel == null)
            {
                throw new ArgumentException("Invalid channel");
            }
            var result = false;
            try
            {
                Logger.Log(Logger.LogSeverity.Info, string.Format("Send response id:{0}, error:{1}", ipcResponse.MsgId, ipcResponse.Error));
                var ipcMsg = new IPCMessage(IPCMessageType.Response, Base64Converter.ToBase64(JsonConverter.ToJson(ipcResponse)));

                if (await channel.SendMessageAsync(ipcMsg))
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
            return result;
        }

        /// <summary>
        /// Dispatches one decoded message by its type. Being async void, it returns to the raising
        /// channel at its first incomplete await, and exceptions are caught and logged here because
        /// the method has no task to carry them.
        /// </summary>
        private async void IpcChannel_MessageReceived(IIPCChannel channel, IPCMessage ipcMessage)
        {
            if (ipcMessage == null)
            {
                Logger.Log(Logger.LogSeverity.Exp, "invalid ipcRequest");
                return;
            }
            try
            {
                switch (ipcMessage.MsgType)
                {
                    case IPCMessageType.Request:
                        {
                            // The payload is Base64 of JSON, the reverse of the encoding the send
                            // methods apply.
                            var request = JsonConverter.FromJson<IPCRequest>(Base64Converter.FromBase64(ipcMessage.Payload));
                            if (request != null)
                            {
                                Logger.Log(Logger.LogSeverity.Info, string.Format("Receive request id:{0}, type:{1}", request.MsgId, request.Type));
                                if (requestHandlers.ContainsKey(request.Type))
                                {
                                    // The handler receives the incoming channel and must send its
                                    // own response; the broker replies itself only when no handler
                                    // is registered.
                                    requestHandlers[request.Type].Invoke(channel, request);
                                }
                                else
                                {
                                    // Unknown request types are answered with ErrorUnsupport, so
                                    // the requester's pending wait completes instead of running
                                    // until cancellation.
                                    await SendResponseAsync(channel, IPCResponse.GenerateResponseForRequest(request, IPCError.ErrorUnsupport));
                                }
                            }
                        }
                        break;
                    case IPCMessageType.Response:
                        {
                            var response = JsonConverter.FromJson<IPCResponse>(Base64Converter.FromBase64(ipcMessage.Payload));
                            if (response != null)
                            {
                                Logger.Log(Logger.LogSeverity.Info, string.Format("Receive response id:{0}, error:{1}", response.MsgId, response.Error));

                                // TryRemove makes completion one-shot: a duplicate response, or
                                // one for a request that already timed out, finds no entry and is
                                // ignored.
                                if (requestTasks.TryRemove(response.MsgId, out var tcs))
                                {
                                    // respond without check of return value here
                                    tcs.SetResult(response);
                                }
                            }
                        }
                        break;
                    case IPCMessageType.Event:
                        {
                            var ipcEvent = JsonConverter.FromJson<IPCEvent>(Base64Converter.FromBase64(ipcMessage.Payload));
                            if (ipcEvent != null)
                            {
                                Logger.Log(Logger.LogSeverity.Info, string.Format("Receive event type:{0}", ipcEvent.Type));
                                if (eventHandlers.ContainsKey(ipcEvent.Type))
                                {
                                    // Events with no registered handler are logged above and then
                                    // dropped; no reply is sent for events.
                                    eventHandlers[ipcEvent.Type].Invoke(channel, ipcEvent);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "method exception");
            }
        }
    }
}
