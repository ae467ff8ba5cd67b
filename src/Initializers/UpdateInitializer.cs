/*
 * Starts either an update or an update check from the command line. Initialize sets the startup
 * type and initializes the cache. For the Update type it stores the client process id from the
 * first value and runs UpdateService; any other type runs UpdateCheckService.
 */
using System;

using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Updater;

namespace Solvelia.Installer.AppStart.Initializers
{
  internal class UpdateInitializer : IInitializer, IDisposable
  {
    private readonly SpLogger _logger;
    private readonly UpdateCache _cache;
    // Servuce for downloading and installing
    private UpdateService _updateService;
    // Service for checking updates
    private UpdateCheckService _updateCheckService;

    public UpdateInitializer(UpdateCache updateCache)
    {
      _cache = updateCache;
      _logger = new SpLogger(_cache);
    }

    private void Check()
    {
      _updateCheckService = new UpdateCheckService(_logger, _cache);
      _updateCheckService.Execute();
    }

    private void Upgrade()
    {
      _updateService = new UpdateService(_logger, _cache);
      _updateService.Execute();
    }

    public void Initialize(CliObject cliObject)
    {
      _cache.SetStartupType(cliObject.Startup);
      // initialize cache
      _cache.Initialize();

      if (cliObject.Type == CliType.Update)
      {
        // The id stored here is what UpdateService checks before closing the running client.
        _cache.InitializeProcessId(cliObject.Value0);
        Upgrade();
        return;
      }

      Check();
    }

    public void Dispose()
    {
      // Only one of the two services is created per run, and neither exists before Initialize,
      // hence the null checks.
      _updateService?.Stop();
      _updateCheckService?.Stop();
      _cache.Dispose();
    }
  }
}
