namespace Solvelia.Installer.AppStart.CommandLine;

/// <summary>
/// The kind of command line switch that was given.
/// </summary>
internal enum CliType
{
    None,
    Help,
    Enrollment,
    Portable,
    Update,
    Check
}
