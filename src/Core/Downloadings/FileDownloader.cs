using Solvelia.Installer.AppStart.Core.Caches;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Utils;

using Solvelia.Installer.AppStart.Logger;

namespace Solvelia.Installer.AppStart.Core.Downloadings
{
  /// <summary>
  /// Represents a file downloader service
  /// </summary>
  internal class FileDownloader : DownloaderBase
  {
    /// <summary>
    /// Downloads the architecture-specific installer or zip into the cache's FilePath.
    /// </summary>
    private readonly SpLogger _logger;
    /// <summary>
    /// internal core cache of the application
    /// </summary>
    private readonly CacheBase _cache;

    public FileDownloader(SpLogger spLogger, CacheBase cache)
      : base(cache)
    {
      _logger = spLogger;
      _cache = cache;
    }

    /// <summary>
    /// Writes the file asynchronously.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    private async Task WriteFileAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
      // File.Create truncates any existing file at FilePath, so a partial earlier download is
      // overwritten.
      using (var fileStream = File.Create(_cache.FilePath))
      {
        var buffer = new byte[4096];

        // Read the response content and write it to the file in chunks
        using (var content = await response.Content.ReadAsStreamAsync())
        {
          while (true)
          {
            int bytesReadThisRound = await content.ReadAsync(buffer, 0, buffer.Length);
            // Cancellation ends the loop quietly, without throwing, so a timed-out read keeps the
            // bytes written so far and no error is raised here.
            if (bytesReadThisRound <= 0 || cancellationToken.IsCancellationRequested)
            {
              break;
            }

            // Each chunk is written before the buffer is cleared, and only the bytesReadThisRound
            // bytes of it are used.
            await fileStream.WriteAsync(buffer, 0, bytesReadThisRound, cancellationToken);
            // clear sensitive data in buffers instead of waiting for the GC to do so
            DataWiper.ClearByteArray(ref buffer);
          }
          await content.FlushAsync();
        }

        await fileStream.FlushAsync(cancellationToken);
      }
    }

    private async Task DownloadFileAsync(string fileName, string downloadUrl)
    {
      // One token covers both the request and the body copy, so the ten-minute limit applies to
      // the whole download.
      using var cts = new CancellationTokenSource();
      cts.CancelAfter(TimeSpan.FromMinutes(DOWNLOAD_TIMEOUT)); // Set timeout

      _logger.LogInfo($"Start download fileName = '{fileName}' from url = '{downloadUrl}'");
      _logger.LogInfo($"Download will be canceled after '{DOWNLOAD_TIMEOUT}' minutes");
      _logger.LogInfo($"Downloading file to: {_cache.FilePath}");

      // A new handler per download so that the validation callback above is applied to this
      // client.
      using (var httpClientHandler = new HttpClientHandler
      {
        ServerCertificateCustomValidationCallback = ServerCertificateValidationCallback
      })
      using (var client = new HttpClient(httpClientHandler) { Timeout = TimeSpan.FromMinutes(DOWNLOAD_TIMEOUT) })
      {
        // GetAsync buffers the whole body by default before returning, so the timeout also covers
        // that buffering; the client's own timeout is raised to the same limit.
        var response = await client.GetAsync(downloadUrl, cts.Token);
        // A non-success status throws here; the callers turn it into a download-failed exit code
        // and an Error progress.
        response.EnsureSuccessStatusCode(); // Ensure the request succeeded

        await WriteFileAsync(response, cts.Token);
      }

      _logger.LogInfo("Download completed successfully");
    }

    /// <summary>
    /// Downloads a file asynchronously using an HTTP GET request.
    /// </summary>
    public async Task DownloadAsync()
    {
      try
      {
        // Installer asset; DownloadPortableAsync uses the zip assets instead.
        SpAssetDto asset = _cache.IsArm64 ? _cache.GetAsset(AssetType.Arm64) : _cache.GetAsset(AssetType.X64);

        _cache.SetProgress(ProgressStatus.DownloadStarted, MessageCodes.DownloadStarted);

        // Download file
        await DownloadFileAsync(asset.name, asset.browser_download_url);

        _cache.SetProgress(ProgressStatus.DownloadCompleted, MessageCodes.DownloadCompleted);
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
        // Exit code is set before the Error progress, since Error handlers may shut down and read
        // it.
        _cache.SetExitCode(ExitCodes.ERROR_DOWNLOAD_FAILED);
        _cache.SetProgress(ProgressStatus.Error, MessageCodes.DownloadFailed, ex);
      }
    }

    public async Task DownloadPortableAsync()
    {
      try
      {
        SpAssetDto asset = _cache.IsArm64 ? _cache.GetAsset(AssetType.ZipArm64) : _cache.GetAsset(AssetType.ZipX64);

        // Portable statuses differ from the installer ones so that progress listeners can tell the
        // two flows apart.
        _cache.SetProgress(ProgressStatus.PortableDownloadStarted, MessageCodes.DownloadStarted);

        // Download file
        await DownloadFileAsync(asset.name, asset.browser_download_url);

        _cache.SetProgress(ProgressStatus.PortableDownloadCompleted, MessageCodes.DownloadCompleted);
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
        _cache.SetExitCode(ExitCodes.ERROR_DOWNLOAD_FAILED);
        _cache.SetProgress(ProgressStatus.Error, MessageCodes.DownloadFailed, ex);
      }
    }
  }
}
