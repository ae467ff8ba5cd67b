/*
 * Runs the client executable once with an enrollment argument when the cache asks for enrollment,
 * and reports start and completion through the cache's progress. Starting the process, logging its
 * output and checking its exit code come from ProcessBase. Any failure is logged and recorded as
 * ERROR_ENROLLMENT_FAILED instead of being thrown.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

using System;

namespace Solvelia.Installer.AppStart.Core.Services;

public class EnrollmentService : ProcessBase
{
  private readonly CoreCache _cache;

  public EnrollmentService(SpLogger spLogger, CoreCache cache)
    : base(spLogger, cache)
  {
    this._cache = cache;
  }

  public void Apply()
  {
    if (!this._cache.ApplyEnrollment)
    {
      this._logger.LogInfo("Skipping enrollment process as per configuration.");
    }
    else
    {
      try
      {
        this._logger.LogInfo("Starting enrollment process...");
        // The token is read from the file at EnrollmentTokenPath before the executable is checked,
        // so a failed token read also ends in the catch below.
        string enrollmentProcessArgs = "/enrollment " + FileLocator.GetToken(this._cache.EnrollmentTokenPath);
        this.CheckProcessFile(this._cache.LocalExePath);
        this._cache.SetProgress(ProgressStatus.EnrollmentStarted, MessageCodes.EnrollmentStarted);
        this.ExecuteVPNProcess(this._cache.LocalExePath, enrollmentProcessArgs, ProgressStatus.EnrollmentCompleted, MessageCodes.EnrollmentCompleted);
        this._logger.LogInfo("Enrollment completed");
      }
      catch (Exception ex)
      {
        this._logger.LogException(ex);
        this._logger.LogWarning("Failed enroll client");
        this._cache.SetExitCode(ExitCodes.ERROR_ENROLLMENT_FAILED);
        this._cache.SetProgress(ProgressStatus.ImportConfigCompleted, MessageCodes.EnrollmentFailed, ex);
      }
    }
  }
}
