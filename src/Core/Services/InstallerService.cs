/*
 * Drives the interactive, non-portable install for the SslVpn application type as a chain of
 * progress events. ExecuteAsync starts the download, and each completed status handled below
 * starts the next step, from verification through to the installer process. Completion and errors
 * pass false, so the application stays open instead of shutting down.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Downloadings;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;

using System.Threading.Tasks;

namespace Solvelia.Installer.AppStart.Core.Services;

public class InstallerService : InstallerServiceBase
{
    public InstallerService(SpLogger spLogger, CoreCache cache)
      : base(spLogger, cache, ApplicationType.SslVpn)
    {
    }

    protected override void HandleProgressChanged()
    {
        switch (_cache.Progress.Status)
        {
            case ProgressStatus.DownloadCompleted:
                new VerifyService(_logger, _cache).Verify();
                break;
            case ProgressStatus.VerifyCompleted:
                new ProcessService(_logger, _cache).Execute();
                break;
            case ProgressStatus.InstallationCompleted:
                CompleteInstallation(false);
                break;
            case ProgressStatus.Error:
                Finalize(false);
                break;
            // Started statuses and other intermediate statuses need no action here.
            default:
                break;
        }
    }

    public override async Task ExecuteAsync()
    {
        await new FileDownloader(this._logger, this._cache).DownloadAsync();
    }
}
