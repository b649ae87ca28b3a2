/*
 * Holds one URL string, read from and written to JSON under the name urlAddress.
 */
using Newtonsoft.Json;

namespace BelroVan.Common
{
    public class CloudUrl
    {
        [JsonProperty("urlAddress")]
        public string UrlAddress { get; set; }
    }
}
