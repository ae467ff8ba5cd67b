using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Logging;

/// <summary>
/// Appends timestamped lines to one log file in the temp folder; a lock keeps lines written from
/// several threads whole.
/// </summary>
public static class FileLogger
{
    private static readonly object _lock = new();

    private static readonly string _logFilePath = Path.Combine(Path.GetTempPath(), "Solvelia_Installer_AppStart.log");

    private static void Write(string level, string message)
    {
        lock (_lock)
        {
            try
            {
                File.AppendAllText(_logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
            catch
            {
                // Logging never stops the installer.
            }
        }
    }

    public static void LogInfo(string message) => Write("INFO", message);

    public static void LogWarning(string message) => Write("WARNING", message);

    public static void LogError(string message) => Write("ERROR", message);

    public static void LogException(Exception ex)
    {
        LogError($"Exception: {ex.Message}");
        LogError($"StackTrace: {ex.StackTrace}");
    }

    public static void LogLicenseMessage() => LogInfo("The license agreement was accepted");
}
