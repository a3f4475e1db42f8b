/*
 * A JSON model of one build, holding its id, program version and the SHA-256 checksum read from
 * sha256CheckSum.
 */
using Newtonsoft.Json;

namespace RalmeTra.Models
{
    public class Build
    {
        public int BuildId { get; set; }
        public int ProgramVersion { get; set; }
        [JsonProperty("sha256CheckSum")]
        public string Sha256 { get; set; }
        
    }
}
