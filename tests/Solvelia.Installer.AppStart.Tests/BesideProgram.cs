using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Tests;

/// <summary>
/// A config folder and an enrollment token file beside the program, removed again on Dispose.
/// </summary>
internal sealed class BesideProgram : IDisposable
{
    public static readonly string ConfigFolder = Path.Combine(AppContext.BaseDirectory, "config");

    private static readonly string TokenFile = Path.Combine(AppContext.BaseDirectory, "enrollment.token");

    public BesideProgram(string? token = null)
    {
        Directory.CreateDirectory(ConfigFolder);
        File.WriteAllText(Path.Combine(ConfigFolder, "office.conf"), "remote vpn.example.org");
        if (token != null)
            File.WriteAllText(TokenFile, token);
    }

    public void Dispose()
    {
        Directory.Delete(ConfigFolder, true);
        File.Delete(TokenFile);
    }
}
