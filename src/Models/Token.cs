/*
 * A JSON model of an OAuth 2.0 token response, mapping access_token, expires_in and token_type to
 * the three properties.
 */
using Newtonsoft.Json;

namespace RalmeTra.Models
{
    public class Token
    {
        [JsonProperty("access_token")]
        public string TokenValue { get; set; }
        [JsonProperty("expires_in")]
        public int TimeOut { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}
