/*
 * Runs the downloaded installer for an update in the background and reports the result through the
 * shared cache's progress. Execute checks the file and publishes InstallationStarted on the
 * calling thread, then hands off to ExecuteInstallerProcess on a worker thread. The worker starts
 * the installer with the /s argument, relays its output and error lines to the base handlers,
 * waits for it to exit and passes the exit code on. Failures at either stage set
 * ERROR_SETUP_FAILED and an Error progress.
 */
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Services;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Solvelia.Installer.AppStart.Logger;

namespace Solvelia.Installer.AppStart.Core.Updater
{
  internal class UpdateProcessService : ProcessBase
  {
    private readonly UpdateCache _cache;

    public UpdateProcessService(SpLogger spLogger, UpdateCache cache) 
      : base(spLogger, cache)
    {
      _cache = cache;
    }

    private void ExecuteInstallerProcess()
    {
      _logger.LogInfo($"Process to execute: '{_cache.FilePath}'");
      // always try to install for current user!
      var process = CreateEXEProcess(_cache.FilePath, "/s");

      try
      {
        _logger.LogInfo("Starting installation process...");

        // Pipe the output and error streams
        process.OutputDataReceived += OnOutputDataReceived;
        process.ErrorDataReceived += OnErrorDataReceived;

        process.Start();
        // Asynchronous line reading may only begin after Start, and the handlers are attached
        // beforehand so early lines already have a subscriber.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        // Blocks only the worker thread started by Task.Run, so Execute has already returned by
        // this point.
        process.WaitForExit();

        FinalizeProcess(process.ExitCode, ProgressStatus.InstallationCompleted, MessageCodes.InstallationCompleted);
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);

        _cache.SetExitCode(ExitCodes.ERROR_SETUP_FAILED);
        _cache.SetProgress(ProgressStatus.Error, MessageCodes.InstallationFailed, ex);
      }
      finally
      {
        // Unsubscribe from events to avoid memory leaks
        process.OutputDataReceived -= OnOutputDataReceived;
        // Runs on success and failure alike, so the handlers are detached and the process released
        // however the run ends.
        process.ErrorDataReceived -= OnErrorDataReceived;
        process.Dispose();
      }
    }

    public void Execute()
    {
      try
      {
        _logger.LogInfo($"Preparing installation process, path: '{_cache.FilePath}'");

        // If this throws, the catch below records the failure and no installer process is ever
        // started.
        CheckProcessFile(_cache.FilePath);

        // update the current progress
        _cache.SetProgress(ProgressStatus.InstallationStarted, MessageCodes.InstallationStarted);

        // Run the installation in a background task
        Task.Run(ExecuteInstallerProcess);
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);

        _cache.SetExitCode(ExitCodes.ERROR_SETUP_FAILED);
        _cache.SetProgress(ProgressStatus.Error, MessageCodes.InstallationFailed, ex);
      }
    }
  }
}
