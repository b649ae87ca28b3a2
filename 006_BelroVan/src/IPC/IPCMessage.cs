/*
 * Defines the envelope carried in each pipe packet body: a version string, a message type and a
 * payload string, with the two-argument constructor stamping version "1.0".
 */
using System;
using Newtonsoft.Json;

namespace BelroVan.IPC
{
    public class IPCMessage
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "type")]
        public IPCMessageType MsgType { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public string Payload { get; set; }

        /// <summary>
        /// Json.NET builds received envelopes through this constructor, so an incoming version is
        /// kept as sent rather than replaced by the default.
        /// </summary>
        [JsonConstructor]
        public IPCMessage(string version, IPCMessageType msgType, string payload)
        {
            this.Version = version;
            this.MsgType = msgType;
            this.Payload = payload;
        }

        public IPCMessage(IPCMessageType msgType, string payload):
            this("1.0", msgType, payload)
        {
        }
    }

    public class IPCMessageReceivedEventArgs : EventArgs
    {
        public IPCMessageReceivedEventArgs(IPCMessage message)
        {
            this.Message = message;
        }

        public IPCMessage Message { get; }
    }
}
