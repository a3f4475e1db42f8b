// Stand-in for the vendor's identity server and API (coreApi), which can't be had here.
// It serves on http://127.0.0.1:PORT/ what the installer asks for: the discovery document,
// client-credentials tokens (any client is taken), and the coreApi calls behind a bearer token
// it issued. It also stands in for the licence server, so it always refuses a licence.
// Releases come from FOLDER/releases.json (shaped as src/Models/Release.cs), their zips from
// FOLDER/<releaseFileName>. Start: mono ApiServer.exe PORT FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RalmeTra.Stubs
{
    /// <summary>
    /// The discovery document here has only token_endpoint, whereas OpenID Connect Discovery
    /// requires issuer, jwks_uri and other fields in it.
    /// </summary>
    public class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly string _folder;

        public string Address { get; }

        public ApiServer(int port, string folder)
        {
            Address = $"http://127.0.0.1:{port}/";
            _folder = folder;
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(Listen);
        }

        public static void Main(string[] args)
        {
            using (var server = new ApiServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Serving " + server.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // closed
                }

                try
                {
                    Respond(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Send(context.Response, 500, new JObject { ["message"] = e.Message });
                }
                context.Response.Close();
            }
        }

        private void Respond(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;

            if (path == "/IdentityServer/.well-known/openid-configuration")
                Send(response, 200, new JObject { ["token_endpoint"] = Address + "IdentityServer/connect/token" });
            else if (path == "/IdentityServer/connect/token" && request.HttpMethod == "POST")
                IssueToken(request, response);
            else if (!path.StartsWith("/coreApi/"))
                Send(response, 404, null);
            else if (!_tokens.Contains(request.Headers["Authorization"]?.Replace("Bearer ", "") ?? ""))
                Send(response, 401, null);
            else if (path.StartsWith("/coreApi/Cc4License/"))
                Send(response, 400, JObject.Parse(@"{""messages"":[
                    {""languageCode"":""eng"",""text"":""The license key is not valid.""},
                    {""languageCode"":""est"",""text"":""Litsentsivõti ei kehti.""}]}"));
            else if (path == "/coreApi/Releases/LatestRelease")
                LatestRelease(int.Parse(request.QueryString["programId"]), int.Parse(request.QueryString["releaseTypeId"]), response);
            else if (path.StartsWith("/coreApi/Builds/Download/"))
                Download(int.Parse(path.Substring("/coreApi/Builds/Download/".Length)), response);
            else if (path == "/coreApi/Builds")
                Send(response, 200, new JArray(Releases()
                    .Where(r => (int)r["programId"] == int.Parse(request.QueryString["programId"]))
                    .Select(r => new JObject { ["buildId"] = r["buildId"], ["programVersion"] = r["programVersion"], ["sha256CheckSum"] = CheckSum(r) })));
            else
                Send(response, 404, null);
        }

        private void IssueToken(HttpListenerRequest request, HttpListenerResponse response)
        {
            string form;
            using (var reader = new StreamReader(request.InputStream))
                form = reader.ReadToEnd();

            if (!form.Split('&').Contains("grant_type=client_credentials"))
            {
                Send(response, 400, new JObject { ["error"] = "unsupported_grant_type" });
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            // A token is accepted for as long as the process runs, although the response says it
            // expires in 3600 seconds as a real OAuth server's would.
            _tokens.Add(token);
            Send(response, 200, new JObject { ["access_token"] = token, ["expires_in"] = 3600, ["token_type"] = "Bearer" });
        }

        private void LatestRelease(int programId, int releaseTypeId, HttpListenerResponse response)
        {
            var release = Releases()
                .Where(r => (bool)r["active"] && (int)r["programId"] == programId && (int)r["releaseTypeId"] == releaseTypeId)
                .OrderByDescending(r => (int)r["programVersion"])
                .FirstOrDefault();
            if (release == null)
            {
                Send(response, 404, new JObject { ["success"] = false, ["resultMsg"] = "No release found" });
                return;
            }

            release["buildCheckSum"] = CheckSum(release);
            Send(response, 200, new JObject { ["success"] = true, ["data"] = release });
        }

        private void Download(int buildId, HttpListenerResponse response)
        {
            var file = Releases().Where(r => (int)r["buildId"] == buildId).Select(ZipFile).FirstOrDefault(File.Exists);
            if (file == null)
            {
                Send(response, 404, null);
                return;
            }

            response.ContentType = "application/zip";
            var bytes = File.ReadAllBytes(file);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private IEnumerable<JObject> Releases()
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(_folder, "releases.json"))).Cast<JObject>();
        }

        private string ZipFile(JObject release)
        {
            return Path.Combine(_folder, (string)release["releaseFileName"]);
        }

        private string CheckSum(JObject release)
        {
            var file = ZipFile(release);
            if (!File.Exists(file))
                return null;
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
        }

        private static void Send(HttpListenerResponse response, int status, JToken body)
        {
            response.StatusCode = status;
            if (body == null)
                return;
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
