namespace Solvelia.Installer.AppStart.Core.Enums;

/// <summary>
/// State of the local client against the latest release; until checked it counts as Update.
/// </summary>
public enum VersionStatus
{
    Update,
    Installed
}
