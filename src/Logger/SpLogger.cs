using System;
using Solvelia.Installer.AppStart.Core.Caches;

namespace Solvelia.Installer.AppStart.Logger;

/// <summary>
///     A logger to support a wpf and silent version of this program
///     with a single code base.
/// </summary>
public class SpLogger
{
    /// <summary>
    /// The startup type is read from the cache on every call, so a logger built before the startup
    /// type is set still follows it.
    /// </summary>
    private readonly CacheBase _cache;

    /// <summary>
    ///     Ctor
    /// </summary>
    /// <param name="cache">CoreCache or UpdateCache</param>
    public SpLogger(CacheBase cache)
    {
        _cache = cache;
    }

    /// <summary>
    ///     Logs message as info into console and log file.
    /// </summary>
    /// <param name="message">Will be logged</param>
    public void LogInfo(string message)
    {
        // In WPF mode nothing is written to the console; only the console startups echo messages
        // there.
        if (_cache.StartupType == CommandLine.StartupType.Wpf)
        {
            Logging.FileLogger.LogInfo(message);
            return;
        }
            
        Logging.FileLogger.LogInfo(message);
        Utils.ConsoleManager.WriteInfo(message);
    }

    /// <summary>
    ///     Logs message as warning into the log file, or as info into console and log file without wpf.
    /// </summary>
    /// <param name="message">Will be logged</param>
    public void LogWarning(string message)
    {
        if (_cache.StartupType == CommandLine.StartupType.Wpf)
        {
            Logging.FileLogger.LogWarning(message);
            return;
        }
        
        Logging.FileLogger.LogInfo(message);
        Utils.ConsoleManager.WriteInfo(message);
    }
    
    /// <summary>
    ///     Logs message as warning into the log file, or as error into console and log file without wpf.
    /// </summary>
    /// <param name="message">Will be logged</param>
    public void LogError(string message)
    {
        if (_cache.StartupType == CommandLine.StartupType.Wpf)
        {
            Logging.FileLogger.LogWarning(message);
            return;
        }
        
        Logging.FileLogger.LogError(message);
        Utils.ConsoleManager.WriteError(message);
    }

    /// <summary>
    ///     Logs exception messages as error into console and log file.
    /// </summary>
    /// <param name="ex">Will be logged</param>
    public void LogException(Exception ex)
    {
        if (_cache.StartupType == CommandLine.StartupType.Wpf)
        {
            // The stack trace only ever goes to the log file; the console gets just the message.
            Logging.FileLogger.LogError($"Exception: {ex.Message}");
            Logging.FileLogger.LogError($"StackTrace: {ex.StackTrace}");
            return;
        }
            
        Logging.FileLogger.LogError($"Exception: {ex.Message}");
        Logging.FileLogger.LogError($"StackTrace: {ex.StackTrace}");
        Utils.ConsoleManager.WriteError(ex.Message);
    }
}
