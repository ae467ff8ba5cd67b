/*
 * Base for update flows. At construction it subscribes to the update cache's ProgressChanged and
 * forwards every change to the derived handler, with no application-type filter; Stop removes the
 * subscription. Execute first requires a readable local version and shuts down with
 * ERROR_FAILED_READ_LOCAL_VERSION if that version is empty. Only then does it start the request
 * for the latest release on a background task.
 */
using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;

using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Requests;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Logger;

using System;
using System.Threading.Tasks;
using System.Windows;

namespace Solvelia.Installer.AppStart.Core.Updater;

internal abstract class UpdateServiceBase
{
  private readonly SpLogger _logger;
  private readonly UpdateCache _cache;

  protected UpdateServiceBase(SpLogger logger, UpdateCache cache)
  {
    this._logger = logger;
    this._cache = cache;
    this.RegisterEvents();
  }

  protected abstract void HandleProgressChanged();

  private void RegisterEvents() => this._cache.ProgressChanged += this.OnProgressChanged;

  private void UnregisterEvents() => this._cache.ProgressChanged -= this.OnProgressChanged;

  private void OnProgressChanged() => this.HandleProgressChanged();

  private bool LocalVersionCheck()
  {
    new VersionService(this._cache).GetAndSetLocalVersion();
    if (!string.IsNullOrEmpty(this._cache.LocalVersion))
      return true;
    this._cache.SetUpdateStatus(UpgradeStatus.Failed);
    this._cache.SetExitCode(ExitCodes.ERROR_FAILED_READ_LOCAL_VERSION);
    this.Shutdown();
    return false;
  }

  protected void SetCurrentInstallerPath()
  {
    // The ARM64 asset is chosen only when the cache says the machine is ARM64. The file is placed
    // in LocalDownloadPath under the asset's own name.
    SpAssetDto asset = !this._cache.IsArm64 ? this._cache.GetAsset(AssetType.X64) : this._cache.GetAsset(AssetType.Arm64);
    string filePath = System.IO.Path.Combine(this._cache.LocalDownloadPath, asset.name);
    this._cache.SetFilePath(filePath);
  }

  /// <summary>
  /// Marks the update as failed and always closes the application with the cache's exit code.
  /// </summary>
  protected void HandleError()
  {
    this._cache.SetUpdateStatus(UpgradeStatus.Failed);
    this.Shutdown();
  }

  protected void HandleDefaultEvent()
  {
    this._logger.LogInfo($"Current progress = '{this._cache.Progress.Status}'");
  }

  protected void Shutdown()
  {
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

  public void Execute()
  {
    if (!this.LocalVersionCheck())
      return;
    // The task is not awaited, so Execute returns while the request is still running.
    Task.Run(async () =>
    {
      await new SpRequest(this._cache).GetLatestReleaseAsync();
    });
  }

  public void Stop() => this.UnregisterEvents();
}
