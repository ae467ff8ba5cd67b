/*
 * Configures the silent portable setup. It validates the extraction directory passed as the first
 * command-line value and stores it in the cache. Later it points the download file at the zip
 * asset for this machine's architecture inside the temp folder.
 */
using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;

using System.IO;
using Solvelia.Installer.AppStart.Utils;
using Solvelia.Installer.AppStart.Logger;

namespace Solvelia.Installer.AppStart.Initializers
{
  internal class SilentPortableInitializer : SilentInitializerBase
  {
    public SilentPortableInitializer(CoreCache cache) 
      : base(cache, new SilentPortableInstallerService(new SpLogger(cache), cache))
    {

    }
    
    protected override bool CheckCliValues(CliObject cliObject)
    {
      // Both the existence check and the PathChecker test must pass; returning false makes the
      // base shut the application down with INVALID_PARAMETER.
      if (!Directory.Exists(cliObject.Value0) || !PathChecker.PortablePathAllowed(cliObject.Value0))
      {
        _logger.LogError($"Portable path '{cliObject.Value0}' doesn't exists");
        return false;
      }
      // set the extraction path
      _cache.SetPortableExtractionPath(cliObject.Value0);
      return true;
    }

    protected override void ConfigureFilePaths()
    {
      SpAssetDto assetValue = _cache.IsArm64 ? _cache.GetAsset(AssetType.ZipArm64) : _cache.GetAsset(AssetType.ZipX64);
      
      // Relies on the base calling InitTempPath first; the zip is saved under the asset's own name
      // inside TempPath.
      _cache.SetFilePath(Path.Combine(_cache.TempPath, assetValue.name));
      _cache.InitializePortablePath();

      _logger.LogInfo($"Local download file path = '{_cache.FilePath}'");
      _logger.LogInfo($"Local extraction path = '{_cache.PortableExtractionPath}'");
    }
  }
}
