namespace Solvelia.Installer.AppStart.Core.Enums;

/// <summary>
/// Result of the updater, written as JSON when it exits.
/// </summary>
public enum UpgradeStatus
{
    Avaliable,
    UpToDate,
    Updated,
    Failed
}
