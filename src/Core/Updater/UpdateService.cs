/*
 * Drives an update run as a chain of progress statuses in the shared update cache. A completed
 * release request leads to checksum verification. A verified file leads to closing the running
 * client and starting the installer. A finished installation leads to clearing the installer file,
 * recording an Updated status with a success exit code, and shutting down. Errors go to
 * HandleError and any other status to HandleDefaultEvent.
 */
using System;
using System.Diagnostics;

using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Downloadings;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;

using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

namespace Solvelia.Installer.AppStart.Core.Updater
{
  internal class UpdateService : UpdateServiceBase
  {
    private readonly SpLogger _logger;
    private readonly UpdateCache _cache;

    public UpdateService(SpLogger logger, UpdateCache cache) 
      :base(logger, cache)
    {
      _logger = logger;
      _cache = cache;
    }

    private void KillClientIfRunning()
    {
      // A process id of 0 means no client was passed, as when the update is started from the
      // console, so nothing is closed.
      if (_cache.ProcessId == 0)
      {
        return; // update from console, no process id
      }
      try
      {
        // Throws if no process has this id; the catch below only logs it, so the update still goes
        // on.
        Process clientProcess = Process.GetProcessById(_cache.ProcessId);

        if (clientProcess.HasExited)
        {
          _logger.LogInfo("Client process has already exited, no action needed");
        }
        else
        {
          _logger.LogInfo($"Closing client process with ID {_cache.ProcessId}");
          // CloseMainWindow only asks the window to close, so Kill follows to end the process
          // regardless.
          clientProcess?.CloseMainWindow();
          clientProcess?.Kill();
          _logger.LogInfo($"Closed client process with ID {_cache.ProcessId}");
        }
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
      }
    }

    private void HandleRequestCompleted()
    {
      SetCurrentInstallerPath();
      // Call Verify here to verify the file checksum
      VerifyService service = new(_logger, _cache);
      service.Verify();
    }

    private void HandleVerifyCompleted()
    {
      // close running solvelia vpn client process
      KillClientIfRunning();

      // Call Execute here to start the update process
      UpdateProcessService processService = new(_logger, _cache);
      processService.Execute();
    }

    private void HandleInstallationCompleted()
    {
      // cleanUp -> newInstaller
      DataWiper.ClearFile(_cache.FilePath);

      // Set before Shutdown so the updated status and exit code are already in the cache when the
      // application closes.
      _cache.SetUpdateStatus(UpgradeStatus.Updated);
      _cache.SetExitCode(ExitCodes.SUCCESS);

      // shutdown application
      Shutdown();
    }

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
        case ProgressStatus.VerifyCompleted:
          HandleVerifyCompleted();
          break;
        case ProgressStatus.InstallationCompleted:
          HandleInstallationCompleted();
          break;
        default:
          HandleDefaultEvent();
          break;
      }
    }
  }
}
