/*
 * Exposes the current bearer token and a way to force fetching a new one.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RalmeTra.Identity
{
    public interface ITokenService
    {
        string Token { get; }
        Task RefreshTokenAsync(CancellationToken cancellationToken);
    }
}
