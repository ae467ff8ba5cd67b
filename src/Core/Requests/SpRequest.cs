/*
 * Fetches the latest client release from the release endpoint, stores it in the shared cache and
 * sorts its assets by file name into typed installer assets. GetLatestReleaseAsync runs the steps
 * in order: it reports RequestStarted, sends a GET whose headers come from cache state, has the
 * cache parse and wipe the body, and then classifies the assets. Failures are not rethrown. They
 * become an exit code and an Error progress on the cache, so callers must check those instead of
 * catching exceptions.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.Core.Downloadings;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.ValueObjects;
using Solvelia.Installer.AppStart.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Solvelia.Installer.AppStart.Core.Requests
{
    internal class SpRequest : DownloaderBase
    {
        #region Fields
        private readonly CacheBase _cache;
        /// <summary>
        /// Each predicate tests a different suffix, and the arm64 ones are split by the presence of
        /// an arm64 ending, so at most one predicate matches any name. For example,
        /// 'client-arm64.exe' becomes Arm64, 'client.exe' becomes X64 and 'client.msi' becomes Msi.
        /// </summary>
        private static readonly Dictionary<Func<SpAssetDto, bool>, AssetType> _assetTypeMapping =
             new Dictionary<Func<SpAssetDto, bool>, AssetType>
             {
                    { asset => IsExeAsset(asset) && !asset.name.EndsWith("arm64.exe"), AssetType.X64 },
                    { asset => IsExeAsset(asset) && asset.name.EndsWith("arm64.exe"), AssetType.Arm64 },
                    { asset => IsZipAsset(asset) && !asset.name.EndsWith("arm64.zip"), AssetType.ZipX64 },
                    { asset => IsZipAsset(asset) && asset.name.EndsWith("arm64.zip"), AssetType.ZipArm64 },
                    { asset => IsMsiAsset(asset), AssetType.Msi }
             };
        #endregion
        #region Ctor
        public SpRequest(CacheBase cache) : base(cache)
        {
            _cache = cache;
        }
        #endregion
        #region Assets
        /// <summary>
        /// Determines the asset type based on the asset name
        /// </summary>
        /// <param name="asset"></param>
        /// <returns></returns>
        private AssetType? GetAssetType(SpAssetDto asset)
        {
            foreach (var mapping in _assetTypeMapping)
            {
                if (mapping.Key(asset))
                    return mapping.Value;
            }
            return null;
        }
        /// <summary>
        /// Checks exe
        /// </summary>
        private static bool IsExeAsset(SpAssetDto asset)
        {
            return asset.name.EndsWith(".exe");
        }
        /// <summary>
        /// Checks zip
        /// </summary>
        private static bool IsZipAsset(SpAssetDto asset)
        {
            return asset.name.EndsWith(".zip");
        }
        /// <summary>
        /// Checks msi
        /// </summary>
        private static bool IsMsiAsset(SpAssetDto asset)
        {
            return asset.name.EndsWith(".msi");
        }
        /// <summary>
        /// Gets the asset value
        /// </summary>
        private void GetAssets()
        {
            // This only appends to the cache's list, so a second run adds duplicates. GetAsset
            // then returns the first entry of a type, which also decides between two x64
            // executables in one release.
            foreach (var asset in _cache.LatestRelease.assets)
            {
                var type = GetAssetType(asset);
                if (!type.HasValue)
                {
                    // A file with any other suffix is logged and skipped, and the request does not
                    // fail.
                    FileLogger.LogWarning("Unrecognized asset type: " + asset.name + " (" + asset.content_type + ")");
                    continue;
                }

                var assetInstaller = new InstallerAsset<SpAssetDto>
                {
                    AssetType = type.Value,
                    Asset = new SpAssetDto(asset)
                };

                _cache.AddInstallerAssets(assetInstaller);
                FileLogger.LogInfo(string.Format("Added asset: {0} as {1}", asset.name, type.Value));
            }
        }
        #endregion
        #region Internals
        /// <summary>
        /// This is an internal part for download <see cref="GetLatestReleaseAsync"/>
        /// </summary>
        /// <returns></returns>
        private async Task<byte[]> InternalLatestReleaseAsync()
        {
            var cts = new CancellationTokenSource();
            // DOWNLOAD_TIMEOUT comes from DownloaderBase and is used as minutes. When it elapses,
            // the token cancels the GET, and the resulting exception reaches the catch in
            // GetLatestReleaseAsync.
            cts.CancelAfter(TimeSpan.FromMinutes(DOWNLOAD_TIMEOUT));

            using (var handler = new HttpClientHandler())
            {
                // Server certificates go through the callback inherited from DownloaderBase.
                handler.ServerCertificateCustomValidationCallback = ServerCertificateValidationCallback;
                using (var client = new HttpClient(handler))
                {
                    // The endpoint receives the machine id, the installed version and the
                    // architecture, so those cache values must be set before this call. The
                    // version is empty when no local client was found.
                    client.DefaultRequestHeaders.Add("x-machine-id", _cache.MachineId);
                    client.DefaultRequestHeaders.Add("de-solvelia-action", "updater");
                    client.DefaultRequestHeaders.Add("de-solvelia-cur", _cache.LocalVersion);
                    client.DefaultRequestHeaders.Add("de-solvelia-arch", _cache.IsArm64 ? "arm64" : "x64");
                    client.DefaultRequestHeaders.Add("de-solvelia-product", "vpn");
                    client.DefaultRequestHeaders.Add("de-solvelia-os", "windows");

                    var response = await client.GetAsync(_cache.RequestUrl, cts.Token);
                    // A non-success status throws HttpRequestException, which the caller turns
                    // into ERROR_REQUEST_FAILED.
                    response.EnsureSuccessStatusCode();

                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
        }
        #endregion
        /// <summary>
        /// Gets the latest installer release
        /// </summary>
        /// <returns></returns>
        public async Task GetLatestReleaseAsync()
        {
            try
            {
                _cache.SetProgress(ProgressStatus.RequestStarted, MessageCodes.RequestStarted);
                byte[] response = await InternalLatestReleaseAsync();

                // The cache decodes the bytes as UTF-8 JSON and wipes the array even when parsing
                // throws, so response must not be read after this line.
                _cache.SetLatestRelease(ref response);
                GetAssets();

                _cache.SetProgress(ProgressStatus.RequestCompleted, MessageCodes.RequestCompleted);
            }
            catch (Exception ex)
            {
                // The inner exception is logged when there is one; otherwise the caught exception
                // itself is logged.
                FileLogger.LogException(ex.InnerException ?? ex);

                _cache.SetExitCode(ExitCodes.ERROR_REQUEST_FAILED);
                _cache.SetProgress( ProgressStatus.Error, MessageCodes.RequestFailed, ex);
            }
        }
    }
}
