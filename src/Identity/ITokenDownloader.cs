/*
 * Abstracts fetching an access token from a given token endpoint URL.
 */
using RalmeTra.Models;

namespace RalmeTra.Identity
{
    public interface ITokenDownloader
    {
        System.Threading.Tasks.Task<Token> DownloadToken(string tokenEndpoint);
    }
}
