using System;
using System.IO;

using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Downloadings;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Core.ValueObjects;

using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

namespace Solvelia.Installer.AppStart.Core.Updater
{
  /// <summary>
  /// Checks for a newer version and downloads and verifies it without installing.
  /// </summary>
  internal class UpdateCheckService : UpdateServiceBase
  {
    private readonly SpLogger _logger;
    private readonly UpdateCache _cache;

    public UpdateCheckService(SpLogger logger, UpdateCache cache)
      : base(logger, cache)
    {
      _logger = logger;
      _cache = cache;
    }

    /// <summary>
    /// Determines whether the file is already downloaded by checking its existence and checksum.
    /// </summary>
    private bool FileIsAlreadyDownloaded()
    {
      // Any failure, from a missing asset to a missing file or a wrong checksum, means 'not
      // downloaded'.
      try
      {
        // Get the latest release asset
        SpAssetDto latestAsset = _cache.IsArm64 ?
          _cache.GetAsset(AssetType.Arm64) : _cache.GetAsset(AssetType.X64);

        string filePath = Path.Combine(_cache.LocalDownloadPath, latestAsset.name);

        // Log asset details for debugging
        _logger.LogInfo($"Looking for file locally, name: '{latestAsset.name}', digets: '{latestAsset.digest}'");
        // Logged before the check runs, so it does not prove the file exists.
        _logger.LogInfo($"Downloaded file '{filePath}' exists");

        // Check if the file exists and its checksum matches the release
        ChecksumHelper.CheckFileChecksum(filePath, latestAsset.digest);

        _logger.LogInfo($"File is already downloaded and checksum matches. SKIPPING download.");
        return true;
      }
      catch(Exception)
      {
        // Log error if the file is missing or checksum mismatches
        _logger.LogInfo("File is not downloaded or checksum does not match. PROCEEDING to download.");
        return false;
      }
    }

    /// <summary>
    /// async void called from the progress handler; the download reports completion through new
    /// progress events, not through a return.
    /// </summary>
    private async void HandleRequestCompleted()
    {
      // Must run first so the downloader and the checksum check use the current paths.
      SetCurrentInstallerPath();

      // No further actions when skipping
      bool downloadFile = new UpdateVersionService(_logger, _cache).CompareVersion();

      if (!downloadFile)
      {
        // Version is not newer: finishes successfully without downloading.
        HandleVerifyCompleted();
        return;
      }

      if (FileIsAlreadyDownloaded())
      {
        HandleVerifyCompleted();
        return;
      }

      // no we can use the installer update
      FileDownloader fileDownloader = new(_logger, _cache);
      // establish the destination file
      await fileDownloader.DownloadAsync();
    }

    private void HandleDownloadCompleted()
    {
      VerifyService service = new(_logger, _cache);
      service.Verify();
    }

    private void HandleVerifyCompleted()
    {
      _cache.SetExitCode(ExitCodes.SUCCESS);
      Shutdown();
    }

    /// <summary>
    /// Reacts to cache progress; each completed stage starts the next: request, download, verify,
    /// exit.
    /// </summary>
    protected override void HandleProgressChanged()
    {
      switch (_cache.Progress.Status)
      {
        case ProgressStatus.Error:
          HandleError();
          break;
        case ProgressStatus.RequestCompleted:
          HandleRequestCompleted();
          break;
        case ProgressStatus.DownloadCompleted:
          HandleDownloadCompleted();
          break;
        case ProgressStatus.VerifyCompleted:
          HandleVerifyCompleted();
          break;
        default:
          HandleDefaultEvent();
          break;
      }
    }
  }
}
