/*
 * Compares the latest release tag with the local version and records in the cache whether an
 * update is available, returning true only in that case.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;

using System;

namespace Solvelia.Installer.AppStart.Core.Updater;

public class UpdateVersionService
{
  private readonly SpLogger _logger;
  private readonly UpdateCache _cache;

  public UpdateVersionService(SpLogger logger, UpdateCache cache)
  {
    this._logger = logger;
    this._cache = cache;
  }

  public bool CompareVersion()
  {
    // Replace removes every v, not just the first, so v1.2.3 becomes 1.2.3 and that value is
    // stored back on the release.
    if (this._cache.LatestRelease.tag_name.StartsWith("v"))
      this._cache.LatestRelease.tag_name = this._cache.LatestRelease.tag_name.Replace("v", string.Empty);
    Version version = new(this._cache.LatestRelease.tag_name);
    // Version compares numerically, so a local 1.2.3 is older than 1.10.0.
    if (new Version(this._cache.LocalVersion) >= version)
    {
      this._cache.SetUpdateStatus(UpgradeStatus.UpToDate);
      return false;
    }
    this._cache.SetUpdateStatus(UpgradeStatus.Avaliable);
    return true;
  }
}
