/*
 * Drives the interactive portable flow for SslVpnPortable: download, package verification,
 * extraction, and a certificate check of the extracted executable. Each step is started by the
 * status the previous step reports. PortableVerifyCompleted finishes through CompleteInstallation,
 * which may import configuration. Passing false there and on errors keeps the application running.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Downloadings;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;

using System.Threading.Tasks;

namespace Solvelia.Installer.AppStart.Core.Services;

public class PortableService : InstallerServiceBase
{
  public PortableService(SpLogger spLogger, CoreCache cache)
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
      case ProgressStatus.PortableVerifyCompleted:
        // CompleteInstallation copies configuration only when the cache's ImportConfig is set.
        this.CompleteInstallation(false);
        break;
      case ProgressStatus.Error:
        this.Finalize(false);
        break;
    }
  }

  public override async Task ExecuteAsync()
  {
    FileDownloader downloader = new(this._logger, this._cache);
    await downloader.DownloadPortableAsync();
  }
}
