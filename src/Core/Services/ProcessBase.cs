/*
 * Shared helpers for running an executable silently. CreateEXEProcess builds a windowless process
 * with redirected output. ExecuteVPNProcess starts it, streams each output line into the log and
 * waits. FinalizeProcess turns the exit code into a success status on the cache or into an
 * exception. Errors are thrown to the caller, which sets the exit code.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;

using System;
using System.Diagnostics;
using System.IO;

namespace Solvelia.Installer.AppStart.Core.Services;

public abstract class ProcessBase
{
  private readonly CacheBase _cache;
  protected readonly SpLogger _logger;

  protected ProcessBase(SpLogger spLogger, CacheBase cache)
  {
    this._logger = spLogger;
    this._cache = cache;
  }

  /// <summary>
  /// Null or empty Data is skipped; Data is null when the stream closes.
  /// </summary>
  protected void OnOutputDataReceived(object sender, DataReceivedEventArgs args)
  {
    if (string.IsNullOrEmpty(args.Data))
      return;
    this._logger.LogInfo(args.Data);
  }

  protected void OnErrorDataReceived(object sender, DataReceivedEventArgs args)
  {
    if (string.IsNullOrEmpty(args.Data))
      return;
    this._logger.LogError(args.Data);
  }

  protected void CheckProcessFile(string filePath)
  {
    if (!File.Exists(filePath))
      throw new FileNotFoundException("Missing installer file in '" + filePath + "'");
  }

  /// <summary>
  /// Only exit code zero counts as success; for example, exit code 5 throws with 5 in the message.
  /// </summary>
  protected void FinalizeProcess(int exitCode, ProgressStatus successStatus, MessageCodes messageCode)
  {
    if (exitCode == 0)
    {
      this._logger.LogInfo("Successfully complete installtion");
      this._cache.SetProgress(successStatus, messageCode);
    }
    else
      throw new Exception($"Installation failed with exit code {exitCode}");
  }

  protected Process CreateEXEProcess(string exePath, string args)
  {
    Process process = new();
    // UseShellExecute must be false for redirection to work. The license-acceptance switch is
    // placed in front of every argument string.
    ProcessStartInfo processStartInfo = new()
    {
      FileName = exePath,
      Arguments = "/accept-license-agreement=yes " + args,
      UseShellExecute = false,
      RedirectStandardOutput = true,
      RedirectStandardError = true,
      CreateNoWindow = true
    };
    process.StartInfo = processStartInfo;
    return process;
  }

  protected void ExecuteVPNProcess(string processPath, string processArgs, ProgressStatus completedStatus, MessageCodes completedMessageCode)
  {
    Process process = CreateEXEProcess(processPath, processArgs);
    try
    {
      process.OutputDataReceived += this.OnOutputDataReceived;
      process.ErrorDataReceived += this.OnErrorDataReceived;
      process.Start();
      // Reading both streams asynchronously keeps a full pipe buffer from blocking the child, and
      // WaitForExit without a timeout also waits for these reads to finish.
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
      process.WaitForExit();
      FinalizeProcess(process.ExitCode, completedStatus, completedMessageCode);
    }
    finally
    {
      process.OutputDataReceived -= this.OnOutputDataReceived;
      process.ErrorDataReceived -= this.OnErrorDataReceived;
      process.Dispose();
    }
  }
}
