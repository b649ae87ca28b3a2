/*
 * Defines an event body made of a type and a payload string; only the two JsonProperty members are
 * serialized, as "type" and "payload".
 */
using System;
using Newtonsoft.Json;

namespace BelroVan.IPC
{
    [JsonObject(MemberSerialization.OptIn)]
    public class IPCEvent
    {
        [JsonProperty(PropertyName = "type")]
        public IPCEventType Type { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public string Payload { get; set; }

        [JsonConstructor]
        public IPCEvent(IPCEventType type, String payload)
        {
            this.Type = type;
            this.Payload = payload;
        }
    }
}
