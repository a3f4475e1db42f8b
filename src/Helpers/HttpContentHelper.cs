/*
 * Turns an object into a JSON request body. The object is serialized with Newtonsoft.Json into a
 * MemoryStream, which is rewound and wrapped as StreamContent tagged application/json.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace RalmeTra.Helpers
{
    public class HttpContentHelper
    {
        public static void SerializeJsonIntoStream(object value, Stream stream)
        {
            // UTF-8 without a byte-order mark and a 1024-byte buffer; leaveOpen is true, so
            // disposing the writer does not close the caller's stream.
            using (var sw = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            using (var jtw = new JsonTextWriter(sw) { Formatting = Formatting.None })
            {
                var js = new JsonSerializer();
                js.Serialize(jtw, value);
                jtw.Flush();
            }
        }

        public static HttpContent CreateHttpContent(object content)
        {
            HttpContent httpContent = null;
            // Null input gives null content, not a JSON null body.
            if (content == null) return httpContent;
            var ms = new MemoryStream();
            SerializeJsonIntoStream(content, ms);
            // Without the rewind, StreamContent would read from the end and send an empty body.
            ms.Seek(0, SeekOrigin.Begin);
            httpContent = new StreamContent(ms);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return httpContent;
        }
    }
}
