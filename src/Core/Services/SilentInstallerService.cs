/*
 * Drives the unattended non-portable install for SslVpn. It follows the same download, verify and
 * install chain as the interactive flow. It also copies the VPN configuration into the temp folder
 * before the installer runs. Its completion and error handlers use the default true, so the
 * application shuts down with the cache's exit code.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Downloadings;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

using System;
using System.IO;
using System.Threading.Tasks;

namespace Solvelia.Installer.AppStart.Core.Services;

public class SilentInstallerService : InstallerServiceBase
{
  public SilentInstallerService(SpLogger spLogger, CoreCache cache)
    : base(spLogger, cache, ApplicationType.SslVpn)
  {
  }

  /// <summary>
  /// A copy failure is only logged; no exit code or progress is set, so the installation continues
  /// without the configuration.
  /// </summary>
  public void CopyConfigFiles()
  {
    try
    {
      string vpnConfigPath = this._cache.VpnConfigPath;
      string tempConfigPath = Path.Combine(this._cache.TempPath, "data\\config");
      if (!Directory.Exists(tempConfigPath))
        Directory.CreateDirectory(tempConfigPath);
      FileLocator.CopyFiles(vpnConfigPath, tempConfigPath);
    }
    catch (Exception ex)
    {
      this._logger.LogException(ex);
      this._logger.LogWarning("Failed copy configurations");
    }
  }

  protected override void HandleProgressChanged()
  {
    switch (this._cache.Progress.Status)
    {
      case ProgressStatus.DownloadCompleted:
        VerifyService verifyService = new(this._logger, this._cache);
        verifyService.Verify();
        break;
      case ProgressStatus.VerifyCompleted:
        // The copy runs synchronously before Execute, so the files are in place when the installer
        // starts.
        this.CopyConfigFiles();
        ProcessService processService = new(this._logger, this._cache);
        processService.Execute();
        break;
      case ProgressStatus.InstallationCompleted:
        this.CompleteInstallation();
        break;
      case ProgressStatus.Error:
        this.Finalize();
        break;
    }
  }

  public override async Task ExecuteAsync()
  {
    FileDownloader downloader = new(this._logger, this._cache);
    await downloader.DownloadAsync();
  }
}
