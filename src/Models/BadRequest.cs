using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RalmeTra.Models
{
    /// <summary>
    /// Deserialized from the API's messages array, one entry per language.
    /// </summary>
    public class BadRequest
    {
        /// <summary>
        /// Dictionary from the API call, where all the errors, translated into different languages. <br />
        /// Current locale should be set in the header with the key value "Accept-Language".
        /// </summary>
        [JsonProperty("messages")]
        public IList<ErrorTranslation> Errors { get; set; }
    }
}
