/*
 * Copies the VPN configuration files into data\config under the portable extraction path, creating
 * that folder if needed, and reports start and completion through the cache. It runs after
 * extraction, when that path already points at the extracted subfolder.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Core.Services;

internal class PortableConfigService
{
  protected readonly SpLogger _logger;
  protected readonly CoreCache _cache;

  public PortableConfigService(SpLogger logger, CoreCache cache)
  {
    this._logger = logger;
    this._cache = cache;
  }

  public void CopyConfigFiles()
  {
    try
    {
      this._cache.SetProgress(ProgressStatus.ImportConfigStarted, MessageCodes.ImportStarted);
      string vpnConfigPath = this._cache.VpnConfigPath;
      string portableConfigPath = Path.Combine(this._cache.PortableExtractionPath, "data\\config");
      if (!Directory.Exists(portableConfigPath))
        Directory.CreateDirectory(portableConfigPath);
      FileLocator.CopyFiles(vpnConfigPath, portableConfigPath);
      this._cache.SetProgress(ProgressStatus.ImportConfigCompleted, MessageCodes.ImportCompleted);
    }
    catch (Exception ex)
    {
      // A failed copy sets ERROR_IMPORT_FAILED and the ImportFailed message but does not rethrow,
      // so the caller's finalization still follows.
      this._logger.LogException(ex);
      this._logger.LogWarning("Failed copy configuration");
      this._cache.SetExitCode(ExitCodes.ERROR_IMPORT_FAILED);
      this._cache.SetProgress(ProgressStatus.ImportConfigCompleted, MessageCodes.ImportFailed, ex);
    }
  }
}
