using System;
using System.Threading.Tasks;

using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Requests;
using Solvelia.Installer.AppStart.Core.Services;

using Solvelia.Installer.AppStart.Utils;
using Solvelia.Installer.AppStart.Wpf;
using Solvelia.Installer.AppStart.Wpf.Factories;
using Solvelia.Installer.AppStart.Wpf.States;
using Solvelia.Installer.AppStart.Logger;

namespace Solvelia.Installer.AppStart.Initializers
{
  /// <summary>
  /// Windowed mode: shows the main window at once and fetches release data in the background.
  /// </summary>
  internal class DefaultInitializer : IInitializer, IDisposable
  {
    protected readonly SpLogger _logger;
    private readonly AppState _appState;
    private readonly CoreCache _cache;
    private readonly InstallerService _installerService;
    private readonly PortableService _portableService;
    private MainWindow _mainWindow;

    public DefaultInitializer(CoreCache cache)
    {
      _cache = cache;

      _appState = new AppState();
      _logger = new SpLogger(cache);
      _installerService = new InstallerService(_logger, cache);
      _portableService = new PortableService(_logger, cache);
    }

    public void Initialize(CliObject cliObject)
    {
      // for the ui set the language
      LanguageLoader.SetCurrentLanguage();

      // initialize the cache
      _cache.Initialize();

      // try to get the local version 
      var versionService = new VersionService(_cache);
      versionService.GetAndSetLocalVersion();

      // show the installer window
      _mainWindow = MainWindowFactory.Create(_appState, _cache, _installerService, _portableService);
      // Shown before the release request, so the window appears without waiting for the network.
      _mainWindow.Show();

      // Get latest version from the server in a background task
      _ = Task.Run(async () =>
      {
        // Get the latest release information from the server
        var request = new SpRequest(_cache);
        await request.GetLatestReleaseAsync();
        // Compare the local version with the latest release
        versionService.CheckVersion();
      });
    }

    public void Dispose()
    {
      _installerService.Stop();
      _portableService.Stop();
      // Window is null when Dispose runs before Initialize.
      _mainWindow?.Close();
      _cache.Dispose();
    }
  }
}
