using Newtonsoft.Json;
using System.Linq;

namespace RalmeTra.Models
{
    /// <summary>
    /// License check result. DatabasePassword arrives encrypted and must pass through
    /// DatabaseConnectionHelper.Decrypt before use.
    /// </summary>
    public class DatabaseConnectionInfo
    {
        public string CompanyName { get; set; }
        public string DatabaseName { get; set; }
        public string ServerLocation { get; set; }
        public string UserName { get; set; }
        public string DatabasePassword { get; set; }

        /// <summary>
        /// It should be the version, what we extract from. 
        /// </summary>
        [JsonProperty("officeVersion")]
        public int ExpectedBuildId { get; set; }
    }
}
