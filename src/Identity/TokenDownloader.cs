/*
 * Gets an access token by posting a client-credentials grant as a form to the given endpoint and
 * reading the JSON reply as a Token.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using RalmeTra.Extensions;
using RalmeTra.Models;

namespace RalmeTra.Identity
{
    public class TokenDownloader : ITokenDownloader
    {
        public async Task<Token> DownloadToken(string tokenEndpoint)
        {
            // Form fields sent in the body: grant type, client secret, scope and client id.
            var content = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("grant_type", @"client_credentials"),
                new System.Collections.Generic.KeyValuePair<string, string>("client_secret", @"CLIENT_SECRET_PLACEHOLDER"),
                new System.Collections.Generic.KeyValuePair<string, string>("scope", @"cc5api"),
                new System.Collections.Generic.KeyValuePair<string, string>("client_id", @"CLIENT_ID_PLACEHOLDER")
            });
            try
            {
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Post, tokenEndpoint))
                {
                    request.Content = content;
                    var resp = await client.SendAsync(request);
                    // The body is parsed before the status check, so a non-JSON error body fails
                    // while parsing; either way the catch below replaces the error.
                    var data = await resp.Content.ReadAsJsonAsync<Token>();
                    if (!resp.IsSuccessStatusCode) throw new Exception($"Failed to get token. Result : {resp.StatusCode}.");
                    return data;
                }
            }
            catch (Exception)
            {
                // Every failure, including a bad status, is rethrown as this one exception, and
                // the original exception is not attached as its inner exception.
                throw new InvalidOperationException("TokenDownloader: Access token get failed");
            }
        }
    }
}
