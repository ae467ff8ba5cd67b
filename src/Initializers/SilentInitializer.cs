using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;

using System.IO;
using Solvelia.Installer.AppStart.Logger;

namespace Solvelia.Installer.AppStart.Initializers
{
  /// <summary>
  /// Silent mode that downloads the setup and runs it, with an enrollment token when one is given.
  /// </summary>
  internal class SilentInitializer : SilentInitializerBase
  {
    public SilentInitializer(CoreCache cache)
      : base(cache, new SilentInstallerService(new SpLogger(cache), cache))
    {

    }

    protected override bool CheckCliValues(CliObject cliObject)
    {
      if (cliObject.Type != CliType.Enrollment)
        return true;

      if (string.IsNullOrWhiteSpace(cliObject.Value0))
      {
        _logger.LogError("Enrollment token is missing");
        return false;
      }
      // set the enrollment token
      _cache.SetEnrollmentToken(cliObject.Value0);
      return true;
    }

    protected override void ConfigureFilePaths()
    {
      // Picks the setup asset matching the machine architecture, as the downloader does.
      SpAssetDto assetValue = _cache.IsArm64 ? _cache.GetAsset(AssetType.Arm64) : _cache.GetAsset(AssetType.X64);

      _cache.SetFilePath(Path.Combine(_cache.TempPath, assetValue.name));

      _logger.LogInfo($"Installer asset = '{assetValue.name}'");
      _logger.LogInfo($"Local download file path = '{_cache.FilePath}'");
    }
  }
}
