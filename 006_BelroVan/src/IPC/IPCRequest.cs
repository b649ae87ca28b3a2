/*
 * Defines a typed request whose id ties it to its response.
 */
using System;
using Newtonsoft.Json;

namespace BelroVan.IPC
{
    [JsonObject(MemberSerialization.OptIn)]
    public class IPCRequest
    {
        [JsonProperty(PropertyName = "id")]
        public Guid MsgId { get; private set; }

        [JsonProperty(PropertyName = "type")]
        public IPCRequestType Type { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public string Payload { get; set; }

        /// <summary>
        /// Json.NET calls this constructor, which draws a new Guid. It then assigns the serialized
        /// id through the private setter, because the property carries JsonProperty, so a received
        /// request keeps the sender's id.
        /// </summary>
        [JsonConstructor]
        public IPCRequest(IPCRequestType type, string payload)
        {
            this.MsgId = Guid.NewGuid();
            this.Type = type;
            this.Payload = payload;
        }
    }
}
