/*
 * Adds a JSON deserialization helper for HttpContent that streams the body through Newtonsoft.Json
 * instead of reading it into a string first.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RalmeTra.Extensions
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// One serializer with default settings, shared by every call.
        /// </summary>
        private static readonly JsonSerializer JsonSerializer = new JsonSerializer();

        public static async Task<T> ReadAsJsonAsync<T>(this HttpContent httpContent)
        {
            using (var stream = await httpContent.ReadAsStreamAsync())
            using (var jsonReader = new JsonTextReader(new StreamReader(stream)))
                return JsonSerializer.Deserialize<T>(jsonReader);
        }
    }
}
