/*
 * Drives the unattended portable flow for SslVpnPortable: download, package verification,
 * extraction and a certificate check of the extracted executable, each triggered by the status the
 * previous step reports. It matches the interactive portable flow, except that completion and
 * errors use the default true, so the application exits with the cache's exit code.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Downloadings;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;

using System.Threading.Tasks;

namespace Solvelia.Installer.AppStart.Core.Services;

public class SilentPortableInstallerService : InstallerServiceBase
{
  public SilentPortableInstallerService(SpLogger spLogger, CoreCache cache)
    : base(spLogger, cache, ApplicationType.SslVpnPortable)
  {
  }

  protected override void HandleProgressChanged()
  {
    switch (this._cache.Progress.Status)
    {
      case ProgressStatus.PortableDownloadCompleted:
        VerifyService verifyService = new(this._logger, this._cache);
        verifyService.VerifyPortable();
        break;
      case ProgressStatus.VerifyCompleted:
        ExtractionService extractionService = new(this._logger, this._cache);
        extractionService.ExtractFiles();
        break;
      case ProgressStatus.ExtractingFilesCompleted:
        PortableVerifyService portableVerifyService = new(this._logger, this._cache);
        portableVerifyService.Verify();
        break;
      // CompleteInstallation imports configuration first when ImportConfig is set, then shuts
      // down.
      case ProgressStatus.PortableVerifyCompleted:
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
    await downloader.DownloadPortableAsync();
  }
}
