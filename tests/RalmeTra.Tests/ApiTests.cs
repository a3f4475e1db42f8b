/*
 * Runs ApiCommunicator and TokenMessageHandler against the stub ApiServer, which each test
 * instance starts on a free loopback port over its own temporary folder. The constructor points
 * the application's URL settings at that server and writes b15.zip and a releases.json; Dispose
 * stops the server and deletes the folder. A test may rewrite releases.json midway, since the
 * server rereads it on every request.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using RalmeTra.Communicators;
using RalmeTra.Helpers;
using RalmeTra.Identity;
using RalmeTra.Stubs;
using Xunit;

namespace RalmeTra.Tests
{
    public class ApiTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "RalmeTra.Tests." + Guid.NewGuid().ToString("N"));
        private readonly ApiServer _server;
        private readonly ApiCommunicator _api = new ApiCommunicator(new TokenDownloader());
        /// <summary>
        /// Only the bytes matter: the server hashes and sends exactly these, so checksums and
        /// downloads are compared with this array.
        /// </summary>
        private readonly byte[] _zip = { 80, 75, 5, 6, 1, 2, 3 };

        public ApiTests()
        {
            Directory.CreateDirectory(_dir);
            // Port 0 lets the system pick a free port; the probe is stopped at once so ApiServer
            // can bind the same one.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new ApiServer(port, _dir);

            // Settings.Default is fetched by reflection and its two URLs are set in memory. The
            // trailing slash matters: with base .../coreApi/, "Builds?programId=1" resolves to
            // /coreApi/Builds, without it to /Builds.
            var settings = (ApplicationSettingsBase)typeof(ApiCommunicator).Assembly
                .GetType("RalmeTra.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["IdentityUrl"] = _server.Address + "IdentityServer/";
            settings["CcApiUrl"] = _server.Address + "coreApi/";

            File.WriteAllBytes(Path.Combine(_dir, "b15.zip"), _zip);
            // For program 15, type 1, the active rows are 150 and 140 (160 is inactive, 170 is
            // type 2), so 150 is latest. b10.zip is never written, so build 100 is listed but
            // can't be downloaded. Build 11 is the only program 1 row.
            WriteReleases(@"
                { buildId: 150, programId: 15, releaseTypeId: 1, programVersion: 150, active: true, releaseFileName: 'b15.zip' },
                { buildId: 160, programId: 15, releaseTypeId: 1, programVersion: 160, active: false, releaseFileName: 'b15.zip' },
                { buildId: 170, programId: 15, releaseTypeId: 2, programVersion: 170, active: true, releaseFileName: 'b15.zip' },
                { buildId: 140, programId: 15, releaseTypeId: 1, programVersion: 140, active: true, releaseFileName: 'b15.zip' },
                { buildId: 100, programId: 10, releaseTypeId: 1, programVersion: 100, active: true, releaseFileName: 'b10.zip' },
                { buildId: 11, programId: 1, releaseTypeId: 1, programVersion: 11, active: true, releaseFileName: 'b15.zip' }");
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        private void WriteReleases(string releases) => File.WriteAllText(Path.Combine(_dir, "releases.json"), "[" + releases + "]");

        [Fact]
        public async Task LicenceCheckIsRefusedWithTheServersEnglishText()
        {
            // The stub answers 400 with English and Estonian texts; the expected message shows the
            // English one is taken and prefixed.
            var e = await Assert.ThrowsAsync<InvalidOperationException>(() => _api.CheckIfLicenseIsValidAsync("ABC-123"));
            Assert.Equal("License check failed. The license key is not valid.", e.Message);

            e = await Assert.ThrowsAsync<InvalidOperationException>(() => _api.CheckIfLicenseIsValidAsync("  "));
            Assert.Equal("Provided license key is empty", e.Message);
        }

        [Fact]
        public async Task MarkingALicenceUsedIsRefused()
        {
            var e = await Assert.ThrowsAsync<InvalidOperationException>(() => _api.MarkLicenseUsedAsync("ABC-123"));
            Assert.Equal("License Mark usage failed. The license key is not valid.", e.Message);
        }

        [Fact]
        public async Task LatestReleaseIsTheNewestActiveOneAndFallsBackToProgram10()
        {
            var release = await _api.GetLatestVersion(15, 1);
            Assert.Equal(150, release.buildId);
            Assert.Equal("b15.zip", release.releaseFileName);
            using (var sha = SHA256.Create())
                Assert.Equal(BitConverter.ToString(sha.ComputeHash(_zip)).Replace("-", "").ToLowerInvariant(), release.buildCheckSum);

            // Only a program 10 row is left, so the stub has nothing for program 15 and build 100
            // can only come from program 10.
            WriteReleases("{ buildId: 100, programId: 10, releaseTypeId: 1, programVersion: 100, active: true, releaseFileName: 'b10.zip' }");
            Assert.Equal(100, (await _api.GetLatestVersion(15, 1)).buildId);
        }

        [Fact]
        public async Task DownloadWritesTheZipAndFailsForAMissingBuild()
        {
            var target = Path.Combine(_dir, "download.zip");
            Assert.Equal(target, await _api.DownloadZipFromCentralAsync(150, target));
            Assert.Equal(_zip, File.ReadAllBytes(target));

            var e = await Assert.ThrowsAsync<InvalidOperationException>(() => _api.DownloadZipFromCentralAsync(0, target));
            Assert.Equal("Build id is zero", e.Message);
            // Build 100 is listed but its zip is missing, so the stub answers 404.
            e = await Assert.ThrowsAsync<InvalidOperationException>(() => _api.DownloadZipFromCentralAsync(100, target));
            Assert.StartsWith("ZIP Download failed", e.Message);
        }

        [Fact]
        public async Task BuildsListHasTheProgramsBuilds()
        {
            // Exactly one build, 11, the only program 1 row; its hash has 64 hex characters
            // because b15.zip exists.
            var build = Assert.Single(await _api.GetBuildsAsync());
            Assert.Equal(11, build.BuildId);
            Assert.Equal(11, build.ProgramVersion);
            Assert.Equal(64, build.Sha256.Length);
        }

        [Fact]
        public async Task TokenIsRefreshedAndTheCallRetriedOnUnauthorized()
        {
            // Trace: the first request carries "stale", the stub answers 401, the handler
            // refreshes, Refreshes becomes 1 so Token is real, and the retry gets 200.
            var tokens = new StaleTokenService(1);
            using (var client = new HttpClient(new TokenMessageHandler(tokens, 10)) { BaseAddress = new Uri(ApiCommunicator.CcApiUrl) })
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("Builds?programId=1")).StatusCode);
            Assert.Equal(1, tokens.Refreshes);

            // Here the token never becomes valid; with these arguments the handler stops after two
            // refreshes and returns the 401.
            tokens = new StaleTokenService(int.MaxValue);
            using (var client = new HttpClient(new TokenMessageHandler(tokens, 10, 2)) { BaseAddress = new Uri(ApiCommunicator.CcApiUrl) })
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("Builds?programId=1")).StatusCode);
            Assert.Equal(2, tokens.Refreshes);
        }

        // Hands out a token the server never issued until it has been refreshed staleFor times.
        private class StaleTokenService : ITokenService
        {
            /// <summary>
            /// Each refresh still runs a real TokenService, so once staleFor is reached Token is
            /// one the stub issued.
            /// </summary>
            private readonly TokenService _tokenService = new TokenService(new TokenDownloader());
            private readonly int _staleFor;

            public StaleTokenService(int staleFor) => _staleFor = staleFor;

            public int Refreshes { get; private set; }

            public string Token => Refreshes < _staleFor ? "stale" : _tokenService.Token;

            public async Task RefreshTokenAsync(CancellationToken cancellationToken)
            {
                Refreshes++;
                await _tokenService.RefreshTokenAsync(cancellationToken);
            }
        }
    }
}
