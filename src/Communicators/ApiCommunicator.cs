/*
 * Wraps the central licensing and release HTTP API. Each public method builds a new
 * TokenMessageHandler and HttpClient rooted at CcApiUrl and sends the request (GetLatestVersion
 * may send two). It turns non-success statuses into InvalidOperationException and deserializes
 * JSON bodies through ReadAsJsonAsync. All methods share the one TokenService created in the
 * constructor, so a token fetched for one call is reused by later calls until it ages out or a 401
 * forces a refresh. On the license endpoints, a bad-request body is read and its English error
 * text, when present, goes into the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RalmeTra.Extensions;
using RalmeTra.Helpers;
using RalmeTra.Identity;
using RalmeTra.Models;
using RalmeTra.Communicators;

namespace RalmeTra.Communicators
{
    public class ApiCommunicator : IApiCommunicator
    {
        public const string IdentityUser = @"CLIENT_ID_PLACEHOLDER";
        public const string IdentityPassword = @"CLIENT_SECRET_PLACEHOLDER";
        /// <summary>
        /// Evaluated from Properties.Settings.Default on each access; IdentityUrl is also the base
        /// address TokenService uses to fetch the discovery document.
        /// </summary>
        public static string IdentityUrl => Properties.Settings.Default.IdentityUrl;
        public static string CcApiUrl => Properties.Settings.Default.CcApiUrl;

        /// <summary>
        /// Read by every TokenMessageHandler this instance creates: the handler takes Token before
        /// each send and calls RefreshTokenAsync after a 401.
        /// </summary>
        private readonly ITokenService _tokenService;
        public ApiCommunicator(ITokenDownloader tokenDownloader)
        {
            // The token service is built here rather than injected, so each ApiCommunicator keeps
            // its own cached token.
            _tokenService = new TokenService(tokenDownloader);
        }

        /// <summary>
        /// Looks up a license with GET Cc4License/{key} and, on success, returns the Data member of
        /// the DataAnswer envelope.
        /// </summary>
        public async Task<DatabaseConnectionInfo> CheckIfLicenseIsValidAsync(string licenseKey)
        {
            // Null, empty or whitespace-only keys fail before any network call, e.g. "  " throws
            // here.
            if (string.IsNullOrWhiteSpace(licenseKey)) throw new InvalidOperationException("Provided license key is empty");
            var requestUri = "Cc4License/" + licenseKey;
            // The client was given the handler through its constructor, so disposing the client at
            // the end of the block also disposes the handler.
            using (var messageHandler = new TokenMessageHandler(_tokenService))
            using (var client = new HttpClient(messageHandler) { BaseAddress = new Uri(CcApiUrl) })
            using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
            {
                var resp = await client.SendAsync(request);

                // 400 is checked before the general success test so the server's own error text
                // can be surfaced.
                if (resp.StatusCode == HttpStatusCode.BadRequest)
                {
                    var result = await resp.Content.ReadAsJsonAsync<BadRequest>();
                    // Takes the first error whose LanguageCode is "eng"; with none, errorMsg is
                    // null and the message becomes "License check failed. Bad request error."
                    var errorMsg = result.Errors.FirstOrDefault(e => e.LanguageCode == "eng")?.Text;
                    throw new InvalidOperationException("License check failed. " + (errorMsg ?? "Bad request error."));
                }

                // Every other non-2xx status, e.g. 404 or 500, ends here with a generic message.
                if (!resp.IsSuccessStatusCode) throw new InvalidOperationException("License check failed. Unexpected error");

                var answer = await resp.Content.ReadAsJsonAsync<DataAnswer<DatabaseConnectionInfo>>();
                return answer.Data;
            }
        }

        /// <summary>
        /// Fetches the latest release for a program and release type; if that request gets any
        /// non-success status, a second request with fixed ids is tried before failing.
        /// </summary>
        public async Task<Release> GetLatestVersion(int progid, int releasetype)
        {
            var requestUri = $"Releases/LatestRelease?programId={progid}&&releaseTypeId={releasetype}";
            // Carries the first outcome out of the inner using block, so the first request message
            // is disposed before the fallback is sent.
            var badResp = false;
            using (var messageHandler = new TokenMessageHandler(_tokenService))
            using (var client = new HttpClient(messageHandler) { BaseAddress = new Uri(CcApiUrl) })
            {
                HttpResponseMessage resp;
                using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    resp = await client.SendAsync(request);

                    if (!resp.IsSuccessStatusCode)
                    {
                        badResp = true;
                    }
                }
                if (badResp)
                {
                    // The failed first response is released before resp is reassigned.
                    resp.Dispose();
                    // The fallback ignores progid and releasetype, so the caller can receive a
                    // release for a different program than it asked for.
                    requestUri = $"Releases/LatestRelease?programId=10&&releaseTypeId=1";
                    using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
                    {
                        resp = await client.SendAsync(request);

                        // Only a failure of the fallback request throws; the first failure is
                        // never reported on its own.
                        if (!resp.IsSuccessStatusCode) throw new InvalidOperationException("GetBuilds: Connection to CysaVo server failed."); 
                    }
                }
                // At this point resp is either the successful first response or the successful
                // fallback.
                var data = await resp.Content.ReadAsJsonAsync<Models.DataAnswer<Models.Release>>();
                return data.Data;
            }
        }

        /// <summary>
        /// Streams a build's ZIP to the given path with GET Builds/Download/{id} and returns that
        /// same path.
        /// </summary>
        public async Task<string> DownloadZipFromCentralAsync(int buildid, string filename)
        {
            // Zero id and blank path are rejected before any request; negative ids are not
            // checked.
            if (buildid == 0) throw new InvalidOperationException("Build id is zero");
            if (string.IsNullOrWhiteSpace(filename)) throw new InvalidOperationException("Folder location is not provided");
            var requestUri = $"Builds/Download/{buildid}";
            using (var messageHandler = new TokenMessageHandler(_tokenService))
            using (var client = new HttpClient(messageHandler) { BaseAddress = new Uri(CcApiUrl) })
            using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
            {
                // The body stream is opened before the status check; on failure it is disposed
                // unread as the exception leaves the using block.
                using (var response = await client.SendAsync(request))
                using (var resposeStream = await response.Content.ReadAsStreamAsync())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // FileMode.Create overwrites or creates the file, and only after a success
                        // status, so a failed download leaves an existing file untouched.
                        using (FileStream streamToWriteTo = File.Open(filename, FileMode.Create))
                        {
                            await resposeStream.CopyToAsync(streamToWriteTo);
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("ZIP Download failed: Could not connect with CC5API server.");
                    }
                    response.Content = null;
                    return filename;
                }
            }
        }

        /// <summary>
        /// Gets all builds
        /// </summary>
        /// <returns>list of Build objects</returns>
        public async Task<IList<Build>> GetBuildsAsync()
        {
            // Builds are requested for a fixed program id.
            using (var messageHandler = new TokenMessageHandler(_tokenService))
            using (var client = new HttpClient(messageHandler) { BaseAddress = new Uri(CcApiUrl) })
            using (var request = new HttpRequestMessage(HttpMethod.Get, "Builds?programId=1"))
            {
                var resp = await client.SendAsync(request);

                if (!resp.IsSuccessStatusCode) throw new InvalidOperationException("GetBuilds: Connection to CysaVo server failed.");

                // Unlike the other endpoints, the body is read as a bare JSON array, not a
                // DataAnswer envelope.
                var data = await resp.Content.ReadAsJsonAsync<List<Build>>();
                
                return data;
            }
        }

        /// <summary>
        /// Marks license as used through the api
        /// </summary>
        /// <param name="licenseKey">license key</param>
        /// <returns></returns>
        public async Task MarkLicenseUsedAsync(string licenseKey)
        {
            // Records the key as used by the current Windows account; blank keys fail before any
            // request.
            if (string.IsNullOrWhiteSpace(licenseKey)) throw new InvalidOperationException("Provided license key is empty");
            var content = new LicenseUse
            {
                LicenseUser = $@"{Environment.UserDomainName}\{Environment.UserName}",
                LicenseKey = licenseKey
            };
            using (var messageHandler = new TokenMessageHandler(_tokenService))
            using (var client = new HttpClient(messageHandler) { BaseAddress = new Uri(CcApiUrl) })
            using (var request = new HttpRequestMessage(HttpMethod.Post, "Cc4License/UseLicenseKey"))
            using (var httpContent = HttpContentHelper.CreateHttpContent(content))
            {
                request.Content = httpContent;
                var resp = await client.SendAsync(request);

                // Same bad-request handling as CheckIfLicenseIsValidAsync, with a different
                // message prefix.
                if (resp.StatusCode == HttpStatusCode.BadRequest)
                {
                    var result = await resp.Content.ReadAsJsonAsync<BadRequest>();
                    var errorMsg = result.Errors.FirstOrDefault(e => e.LanguageCode == "eng")?.Text;
                    throw new InvalidOperationException("License Mark usage failed. " + (errorMsg ?? "Bad request error."));
                }

                // A success status ends the call; the response body is not read.
                if (!resp.IsSuccessStatusCode) throw new InvalidOperationException("License Mark usage failed. Unexpected error");
            }
        }
    }
}
