/*
 * Runs the downloaded installer silently and reports the outcome through the cache. Execute checks
 * that the installer file exists, sets InstallationStarted and moves the blocking work to a
 * thread-pool task. ExecuteInstallerProcess builds the arguments from cache flags and runs the
 * process with its output logged. It then sets InstallationCompleted, or on any failure sets
 * ERROR_SETUP_FAILED and an Error status.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Solvelia.Installer.AppStart.Core.Services;

internal class ProcessService : ProcessBase
{
  private const string SEPARATOR = " ";
  private readonly CoreCache _cache;

  public ProcessService(SpLogger spLogger, CoreCache cache)
    : base(spLogger, cache)
  {
    this._cache = cache;
  }

  /// <summary>
  /// Builds a log file name in the temp folder, stamped with the local time down to the second; on
  /// any exception the result is an empty string.
  /// </summary>
  private string GetMSILogPath()
  {
    try
    {
      string fileName = $"Solvelia_Installer_{DateTime.Now:yyyyMMddHHmmss}.log";
      return Path.Combine(Path.GetTempPath(), fileName);
    }
    catch
    {
      return string.Empty;
    }
  }

  /// <summary>
  /// Uses standard msiexec switches: /i installs the package, /quiet and /norestart suppress the UI
  /// and any reboot, and /l*v writes a verbose log to the given path.
  /// </summary>
  private (string ProcessName, string ProcessArgs) MsiProcessInformation() => ("msiexec.exe", "/i \"" + this._cache.FilePath + "\" /quiet /norestart /l*v \"" + this.GetMSILogPath() + "\"");

  /// <summary>
  /// A token already held in the cache takes precedence; only when it is empty is the token read
  /// from the file at EnrollmentTokenPath. Either way the result is /enrollment, a space and the
  /// token.
  /// </summary>
  private string EnrollmentArgs()
  {
    StringBuilder stringBuilder = new StringBuilder();
    if (this._cache.EnrollmentToken.Length > 0)
    {
      stringBuilder.Append("/enrollment");
      stringBuilder.Append(SEPARATOR);
      stringBuilder.Append(this._cache.EnrollmentToken);
      return stringBuilder.ToString();
    }

    stringBuilder.Append("/enrollment");
    stringBuilder.Append(SEPARATOR);
    stringBuilder.Append(FileLocator.GetToken(this._cache.EnrollmentTokenPath));
    return stringBuilder.ToString();
  }

  private (string ProcessName, string ProcessArgs) GetProcessInformations()
  {
    StringBuilder stringBuilder = new();
    // For example, with system import on and enrollment off the result is /s /sys-import, which
    // CreateEXEProcess later prefixes with the license switch.
    stringBuilder.Append("/s");
    if (this._cache.IsSystemImport)
    {
      stringBuilder.Append(SEPARATOR);
      stringBuilder.Append("/sys-import");
    }
    if (this._cache.ApplyEnrollment)
    {
      stringBuilder.Append(SEPARATOR);
      stringBuilder.Append(this.EnrollmentArgs());
    }
    return (this._cache.FilePath, stringBuilder.ToString());
  }

  private void ExecuteInstallerProcess()
  {
    var (processName, processArgs) = this.GetProcessInformations();
    this._logger.LogInfo("Process to execute: '" + processName + "'");
    Process process = CreateEXEProcess(processName, processArgs);
    try
    {
      this._logger.LogInfo("Starting installation process...");
      // Everything from /enrollment onward is masked in the log, so /s /enrollment followed by a
      // token is logged as /s /enrollment *** and the token never reaches the log.
      int enrollmentIndex = processArgs.IndexOf("/enrollment", StringComparison.Ordinal);
      this._logger.LogInfo("Process Arguments = " + (enrollmentIndex < 0 ? processArgs : processArgs.Substring(0, enrollmentIndex) + "/enrollment ***"));
      process.OutputDataReceived += this.OnOutputDataReceived;
      process.ErrorDataReceived += this.OnErrorDataReceived;
      process.Start();
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
      process.WaitForExit();
      this.FinalizeProcess(process.ExitCode, ProgressStatus.InstallationCompleted, MessageCodes.InstallationCompleted);
    }
    catch (Exception ex)
    {
      this._logger.LogException(ex);
      this._cache.SetExitCode(ExitCodes.ERROR_SETUP_FAILED);
      this._cache.SetProgress(ProgressStatus.Error, MessageCodes.InstallationFailed, ex);
    }
    finally
    {
      process.OutputDataReceived -= this.OnOutputDataReceived;
      process.ErrorDataReceived -= this.OnErrorDataReceived;
      process.Dispose();
    }
  }

  public async void Execute()
  {
    try
    {
      this._logger.LogInfo("Preparing installation process, path: '" + this._cache.FilePath + "'");
      this.CheckProcessFile(this._cache.FilePath);
      this._cache.SetProgress(ProgressStatus.InstallationStarted, MessageCodes.InstallationStarted);
      // Execute is async void, so the caller regains control at this await; failures inside the
      // task are handled in ExecuteInstallerProcess itself.
      await System.Threading.Tasks.Task.Run(ExecuteInstallerProcess);
    }
    catch (Exception ex)
    {
      this._logger.LogException(ex);
      this._cache.SetExitCode(ExitCodes.ERROR_SETUP_FAILED);
      this._cache.SetProgress(ProgressStatus.Error, MessageCodes.InstallationFailed, ex);
    }
  }
}
