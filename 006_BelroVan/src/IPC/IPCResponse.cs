/*
 * Serialized with opt-in members, so only id, error and payload appear in the JSON; Json.NET
 * builds instances through the annotated constructor because MsgId has a private setter.
 */
using System;
using Newtonsoft.Json;

namespace BelroVan.IPC
{
    /// <summary>
    /// Answer to an IPCRequest: the request's id echoed, so the sender can match it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class IPCResponse
    {
        [JsonProperty(PropertyName = "id")]
        public Guid MsgId { get; private set; }

        [JsonProperty(PropertyName = "error")]
        public IPCError Error { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public string Payload { get; set; }

        [JsonConstructor]
        public IPCResponse(Guid id, IPCError error, string payload)
        {
            this.MsgId = id;
            this.Error = error;
            this.Payload = payload;
        }

        /// <summary>
        /// Echoes the request id with no payload; the caller sets Payload afterwards when it has
        /// data.
        /// </summary>
        public static IPCResponse GenerateResponseForRequest(IPCRequest request, IPCError error = IPCError.NoError)
        {
            return new IPCResponse(request.MsgId, error, null);
        }
    }
}
