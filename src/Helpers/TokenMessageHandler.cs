/*
 * Puts a bearer token from ITokenService on each outgoing request. When the server answers 401, it
 * waits, forces a token refresh and resends the same request, up to a retry limit. It wraps its
 * own HttpClientHandler, so each instance has its own connections.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using RalmeTra.Identity;

namespace RalmeTra.Helpers
{
    public class TokenMessageHandler : DelegatingHandler
    {
        private readonly ITokenService _tokenService;
        private readonly int _retryTimeMs;
        private readonly int _retryLimit;

        public TokenMessageHandler(ITokenService tokenService, int retryTimeMs = 1000, int retryLimit = 10)
            : base(new HttpClientHandler())
        {
            _tokenService = tokenService;
            _retryLimit = retryLimit;
            _retryTimeMs = retryTimeMs;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var retryCount = 0;

            while (true)
            {
                // Set again on each pass, so a resend carries the refreshed token.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _tokenService.Token);

                var response = await base.SendAsync(request, cancellationToken);

                // With the defaults, up to 10 retries and 11 sends in all; the eleventh 401 is
                // returned to the caller as is.
                if (response.StatusCode == HttpStatusCode.Unauthorized && retryCount < _retryLimit)
                {
                    response.Dispose();
                    // Each retry first waits _retryTimeMs, 1000 ms by default; cancellation ends
                    // the wait with an exception.
                    await Task.Delay(_retryTimeMs, cancellationToken);
                    await _tokenService.RefreshTokenAsync(cancellationToken);
                    retryCount++;
                }
                else
                {
                    return response;
                }
            }
        }
    }
}
