using System;

using Solvelia.Installer.AppStart.CommandLine;

namespace Solvelia.Installer.AppStart.Initializers
{
  /// <summary>
  /// One start mode of the application; App disposes it on exit.
  /// </summary>
  internal interface IInitializer : IDisposable
  {
    void Initialize(CliObject cliObject);
  }
}
