/*
 * Pairs an asset type with an optional asset object of any reference type.
 */
#nullable enable
using Solvelia.Installer.AppStart.Core.Enums;

namespace Solvelia.Installer.AppStart.Core.ValueObjects
{
  public class InstallerAsset<T> where T : class
  {
    public AssetType AssetType { get; set; }
    public T? Asset { get; set; }
  }
}
