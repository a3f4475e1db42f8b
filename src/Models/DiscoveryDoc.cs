/*
 * A JSON model that reads only token_endpoint from a discovery document.
 */
using Newtonsoft.Json;

namespace RalmeTra.Models
{
    public class DiscoveryDoc
    {
        [JsonProperty("token_endpoint")]
        public string TokenEndpoint { get; set; }
    }
}
