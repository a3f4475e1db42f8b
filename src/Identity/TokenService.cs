/*
 * Caches an access token and renews it once 80% of its lifetime has passed or when a refresh is
 * forced. Renewal first reads the OpenID Connect discovery document from IdentityUrl to find the
 * token endpoint. It then asks the injected ITokenDownloader for a token and stores it with its
 * request time. The Token property blocks on this work under a lock shared by all instances;
 * RefreshTokenAsync runs the same work without that lock.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RalmeTra.Communicators;
using RalmeTra.Extensions;
using RalmeTra.Models;

namespace RalmeTra.Identity
{
    public class TokenService : ITokenService
    {
        private readonly ITokenDownloader _tokenDownloader;
        private TokenStore _tokenStore;

        /// <summary>
        /// Static, so every TokenService instance in the process shares this lock.
        /// </summary>
        private static readonly object LockObject = new object();

        public string Token
        {
            get
            {
                lock (LockObject)
                {
                    // Runs GetTokenAsync on the thread pool and blocks for the result; a failure
                    // reaches the caller wrapped in an AggregateException.
                    return Task.Run(async () => await GetTokenAsync()).Result.Token;
                }
            }
        }

        public TokenService(ITokenDownloader tokenDownloader)
        {
            _tokenDownloader = tokenDownloader;
            _tokenStore = new TokenStore();
        }

        public async Task RefreshTokenAsync(CancellationToken cancellationToken = default)
        {
            await GetTokenAsync(true, cancellationToken);
        }

        private async Task<TokenStore> GetTokenAsync(bool forceRefresh = false, CancellationToken cancellationToken = default)
        {
            // The usable lifetime is 80% of ExpiresIn, e.g. 3600 s gives 2880 s. A fresh store has
            // ExpiresIn 0, so the first call always downloads.
            var expireTime = _tokenStore?.ExpiresIn - (_tokenStore?.ExpiresIn * 0.2) ?? 0;
            // Seconds since the cached token was requested, measured with local DateTime.Now.
            var currentlyExpired = _tokenStore != null ? DateTime.Now.Subtract(_tokenStore.Requested).TotalSeconds : 0;

            // A 3600 s token requested 1000 s ago is returned as is; after 2880 s, or when
            // forceRefresh is set, a new one is fetched.
            if (_tokenStore != null && expireTime > currentlyExpired && !forceRefresh)
            {
                return _tokenStore;
            }

            // Requested is stamped before the network calls, so the lifetime count starts when the
            // request is made.
            var tokenStore = new TokenStore{Requested = DateTime.Now};
            try
            {
                var disco = await GetDiscoveryDocAsync(cancellationToken);
                var tok = await _tokenDownloader.DownloadToken(disco.TokenEndpoint);
                tokenStore.Token = tok.TokenValue;
                tokenStore.ExpiresIn = tok.TimeOut;
            }
            catch (Exception e)
            {
                throw new Exception("TokenService: Failed to get token.", e);
            }

            // The cache is replaced only after a successful download; on failure the previous
            // store stays in place.
            _tokenStore = tokenStore;
            return _tokenStore;
        }

        private async Task<DiscoveryDoc> GetDiscoveryDocAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // A new client on each call, with a 10 second timeout. The discovery path is
                // relative, so IdentityUrl needs a trailing slash to keep any path it has.
                using (var httpClient = new HttpClient { BaseAddress = new Uri(ApiCommunicator.IdentityUrl), Timeout = TimeSpan.FromSeconds(10) })
                using (var req = new HttpRequestMessage(HttpMethod.Get, ".well-known/openid-configuration"))
                {
                    var resp = await httpClient.SendAsync(req, cancellationToken);
                    if (!resp.IsSuccessStatusCode) throw new Exception($"Failed to get discovery document. Result : {resp.StatusCode}.");
                    var data = await resp.Content.ReadAsJsonAsync<DiscoveryDoc>();
                    return data;
                }
            }
            catch (Exception)
            {
                // Any failure, including a timeout or bad status, becomes this generic exception
                // without its cause; GetTokenAsync then wraps it again.
                throw new Exception("GetDiscovertToken: Failed to get discovery document");
            }
        }

        /// <summary>
        /// One cache entry: the token value, its lifetime in seconds as reported by the downloader,
        /// and when it was requested.
        /// </summary>
        private class TokenStore
        {
            public DateTime Requested { get; set; }
            public string Token { get; set; }
            public int ExpiresIn { get; set; }
        }
    }
}
