/*
 * Runs a silent install or portable setup without a window. Initialize validates the command-line
 * values through the subclass, initializes the cache, and records the application type and
 * system-import flag. It reads the local version for installs only, fetches the latest release,
 * then prepares the temp and file paths and runs the service. Dispose stops the service and
 * disposes the cache.
 */
using System;
using System.Threading.Tasks;

using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Requests;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Core.Enums;

using Solvelia.Installer.AppStart.Logger;

using System.Windows;

namespace Solvelia.Installer.AppStart.Initializers
{
  internal abstract class SilentInitializerBase : IInitializer, IDisposable
  {
    protected readonly SpLogger _logger;
    protected readonly CoreCache _cache;
    protected readonly InstallerServiceBase _service;

    protected SilentInitializerBase(CoreCache cache, InstallerServiceBase service)
    {
      _logger = new SpLogger(cache);
      _cache = cache;
      _service = service;
    }

    private async Task StartDownloadAndInstallationAsync()
    {
      try
      {
        // Initialized first because subclasses build the download file path from TempPath in
        // ConfigureFilePaths.
        _cache.InitTempPath();
        ConfigureFilePaths();
        // Start the download and install
        await _service.ExecuteAsync();
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
        // Any failure here, including path setup, is reported as DownloadFailed through the Error
        // progress status.
        _cache.SetProgress(ProgressStatus.Error, MessageCodes.DownloadFailed, ex);
      }
    }

    protected abstract void ConfigureFilePaths();

    protected abstract bool CheckCliValues(CliObject cliObject);

    public async void Initialize(CliObject cliObject)
    {
      if (!CheckCliValues(cliObject))
      {
        // Invalid values end the application with INVALID_PARAMETER before the cache is
        // initialized or any request is made.
        Application.Current.Shutdown((int)ExitCodes.INVALID_PARAMETER);
        return;
      }

      // initialize the cache
      _cache.Initialize();

      // Any service other than SilentInstallerService is recorded as the portable type.
      _cache.SetApplicationType(_service is SilentInstallerService ? 
        ApplicationType.SilentInstaller : ApplicationType.SilentPortable);

      _cache.SetSystemImport(cliObject.IsSystemImport);

      if (_service is SilentInstallerService)
      {
        // try to get the local version
        var versionService = new VersionService(_cache);
        versionService.GetAndSetLocalVersion();
      }

      // Get latest version from the server
      var request = new SpRequest(_cache);
      await request.GetLatestReleaseAsync();

      // Start download and install
      await StartDownloadAndInstallationAsync();
    }

    public void Dispose()
    {
      _service.Stop();
      _cache.Dispose();
    }
  }
}
