namespace Solvelia.Installer.AppStart.CommandLine;

/// <summary>
/// How the application starts; Wpf is the default when no switch is given.
/// </summary>
public enum StartupType
{
    Wpf,
    Help,
    Error,
    Silent,
    Enrollment,
    Portable,
    Update
}
