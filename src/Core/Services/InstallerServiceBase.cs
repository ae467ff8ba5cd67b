/*
 * Base for the install flows. At construction it subscribes to the cache's ProgressChanged and
 * forwards each change to the derived HandleProgressChanged, but only while the cache's
 * application type matches the one the flow was built for; Stop removes the subscription. Derived
 * classes end their chain through CompleteInstallation or Finalize, which import portable
 * configuration when asked and then may shut the application down with the cache's exit code.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;

using System;
using System.Threading.Tasks;
using System.Windows;

namespace Solvelia.Installer.AppStart.Core.Services;

public abstract class InstallerServiceBase

{
  protected readonly SpLogger _logger;
  protected readonly CoreCache _cache;
  protected readonly ApplicationType _supportedApplicationType;

  protected InstallerServiceBase(SpLogger spLogger, CoreCache cache, ApplicationType supportedApplicationType)
  {
    this._logger = spLogger;
    this._cache = cache;
    this._supportedApplicationType = supportedApplicationType;
    this.RegisterEvents();
  }

  protected abstract void HandleProgressChanged();

  private void RegisterEvents() => this._cache.ProgressChanged += this.OnProgressChanged;

  private void UnregisterEvents() => this._cache.ProgressChanged -= this.OnProgressChanged;

  private void OnProgressChanged()
  {
    if (this._cache.ApplicationType != this._supportedApplicationType)
      return;
    this.HandleProgressChanged();
  }

  protected void CompleteInstallation(bool shutdownApplication = true)
  {
    // The config import runs before Finalize, so an exit code set by a failed copy is the one used
    // at shutdown.
    if (this._cache.ImportConfig && this._cache.ApplicationType == ApplicationType.SslVpnPortable)
    {
      new PortableConfigService(this._logger, this._cache).CopyConfigFiles();
    }

    this.Finalize(shutdownApplication);
  }

  protected void Finalize(bool shutdownApplication = true)
  {
    // With false nothing happens, which leaves the application running.
    if (!shutdownApplication)
      return;
    // Without a WPF application or dispatcher the process is ended directly. Otherwise Shutdown
    // runs on the dispatcher thread, marshalled with Invoke when the call comes from another
    // thread.
    if (System.Windows.Application.Current?.Dispatcher == null)
    {
      this._logger.LogInfo("Application.Current.Dispatcher is null, using Environment.Exit");
      Environment.Exit(this._cache.ExitCode);
    }
    else if (System.Windows.Application.Current.Dispatcher.CheckAccess())
      System.Windows.Application.Current.Shutdown(this._cache.ExitCode);
    else
      System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown(this._cache.ExitCode));
  }

  public abstract Task ExecuteAsync();

  public void Stop() => this.UnregisterEvents();
}
