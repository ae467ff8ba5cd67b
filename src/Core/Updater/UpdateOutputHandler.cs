/*
 * Serializes an update status, version and message to JSON through UpdateOutput; if that throws,
 * the exception's message is returned instead, so callers always get a string but not always JSON.
 */
using System;

using Newtonsoft.Json;

using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.ValueObjects;

namespace Solvelia.Installer.AppStart.Core.Updater
{
  public static class UpdateOutputHandler
  {

    public static string CreateOutput(UpgradeStatus status, string version, string message)
    {
      try
      {
        var updateOutput = new UpdateOutput(status, version, message);
        return JsonConvert.SerializeObject(updateOutput);
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
    }
  }
}
