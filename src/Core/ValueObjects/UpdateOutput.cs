/*
 * Carries the status, version and last message of an update, stamped with the current UTC time as
 * text when constructed.
 */
using System;

using Solvelia.Installer.AppStart.Core.Enums;

namespace Solvelia.Installer.AppStart.Core.ValueObjects
{
  public class UpdateOutput
  {
    public string UtcDateTime { get; set; }
    public UpgradeStatus Status { get; set; }
    public string Version { get; set; }
    public string LastMessage { get; set; }

    public UpdateOutput(UpgradeStatus status, string updateVersion, string lastMessage)
    {
      // ToString uses the current culture's format, so this text can differ between machines.
      UtcDateTime = DateTime.UtcNow.ToString();
      Status = status;
      Version = updateVersion;
      LastMessage = lastMessage;
    }
  }
}
