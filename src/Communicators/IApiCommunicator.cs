using System.Collections.Generic;
using System.Threading.Tasks;
using RalmeTra.Models;

namespace RalmeTra.Communicators
{
    /// <summary>
    /// Contract for the API calls. The shown implementation reports every failure by throwing
    /// InvalidOperationException.
    /// </summary>
    public interface IApiCommunicator
    {
        /// <summary>
        /// Gets information about licence key
        /// </summary>
        /// <param name="licenseKey">License key</param>
        /// <returns> Data about licences and used licence key</returns>
        Task<DatabaseConnectionInfo> CheckIfLicenseIsValidAsync(string licenseKey);

        /// <summary>
        /// Gets latest version for selected program
        /// </summary>
        /// <param name="progid">id of program</param>
        /// <param name="releasetype">release type id</param>
        /// <returns></returns>
        Task<Release> GetLatestVersion(int progid, int releasetype);
        /// <summary>
        /// Marks license as used
        /// </summary>
        /// <param name="licenseKey">license key</param>
        /// <returns></returns>
        Task MarkLicenseUsedAsync(string licenseKey);

        /// <summary>
        /// Downloads the ZIP file of a build
        /// </summary>
        /// <param name="buildid">build ID</param>
        /// <param name="filename">ZIP file name</param>
        /// <returns></returns>
        Task<string> DownloadZipFromCentralAsync(int buildid, string filename);

        /// <summary>
        /// Gets all builds
        /// </summary>
        Task<IList<Build>> GetBuildsAsync();

    }
}
