namespace Solvelia.Installer.AppStart.Core.Enums;

/// <summary>
/// Kinds of messages shown in the window; each has a title in the language strings.
/// </summary>
public enum ErrorTypes
{
    ERROR_SUCCESS,
    ERROR_WARNING,
    ERROR_UPTODATE,
    ERROR_FAILURE
}
