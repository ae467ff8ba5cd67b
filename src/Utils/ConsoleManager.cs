/*
 * Writes the output of the console modes. Initialize attaches to the parent process's console, the
 * Write methods send lines to standard output or, for errors, to standard error, and Cleanup
 * detaches again. The help, license and update texts are fixed English lines built on WriteInfo
 * and WriteError, so Initialize has to come before any of them for the lines to reach the caller's
 * console.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Documents;

using Solvelia.Installer.AppStart.Properties;

namespace Solvelia.Installer.AppStart.Utils;

/// <summary>
/// Console output of the console modes; the program is a WinExe, so it attaches to the console of
/// the process that started it.
/// </summary>
public static class ConsoleManager
{
    /// <summary>
    /// -1 asks AttachConsole for the console of the parent process rather than of a given process
    /// id.
    /// </summary>
    private const int ATTACH_PARENT_PROCESS = -1;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool AttachConsole(int dwProcessId);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool FreeConsole();

    public static void Initialize()
    {
        AttachConsole(ATTACH_PARENT_PROCESS);
    }

    public static void Cleanup()
    {
        FreeConsole();
    }

    public static void WriteInfo(string message)
    {
        Console.Out.WriteLine(message);
    }

    public static void WriteError(string message)
    {
        Console.Error.WriteLine(message);
    }

    public static void WriteExit(int exitCode)
    {
        WriteInfo($"Exit code: {exitCode}");
    }

    public static void PrintHelpMessage()
    {
        // Each switch line pads its description to the same column, so a new switch keeps the help
        // aligned only with the same padding.
        WriteInfo("Usage: installer [switches]");
        WriteInfo("  (no switches)                    opens the installer window");
        WriteInfo("  /help                            shows this help");
        WriteInfo("  /show-license                    prints the license agreement");
        WriteInfo("  /accept-license-agreement=yes    accepts the license agreement, needed by every switch below");
        WriteInfo("  /s                               installs the VPN client silently");
        WriteInfo("  /sys-import                      installs silently and imports the VPN configs for the system");
        WriteInfo("  /enrollment <token>              installs silently and enrolls the client with the token");
        WriteInfo("  /portable <folder>               unpacks the portable VPN client into the folder");
    }

    public static void PrintUpdateHelpMessage()
    {
        WriteInfo("Usage: installer /check | /update <process id>");
        WriteInfo("  /check                           downloads and verifies a newer setup");
        WriteInfo("  /update <process id>             closes the client with that process id and runs the downloaded setup");
    }

    /// <summary>
    /// Prints the English license as plain text, read from its RTF by WPF.
    /// </summary>
    public static void PrintLicense()
    {
        // The RTF is loaded into an empty FlowDocument through a TextRange that spans it, and
        // range.Text then gives the text without its RTF formatting.
        FlowDocument document = new();
        TextRange range = new(document.ContentStart, document.ContentEnd);
        using MemoryStream memory = new(Encoding.UTF8.GetBytes(Resources.eula_en));
        // The resource string becomes UTF-8 bytes because TextRange.Load reads from a stream, and
        // DataFormats.Rtf makes WPF parse that stream as RTF.
        range.Load(memory, DataFormats.Rtf);
        WriteInfo(range.Text);
    }

    public static void PrintLicenseMessage()
    {
        WriteInfo("The license agreement was accepted with /accept-license-agreement=yes");
    }

    public static void PrintLicenseErrorMessage()
    {
        WriteError("The license agreement was not accepted. Read it with /show-license and accept it with /accept-license-agreement=yes");
    }

    /// <summary>
    /// The update payload goes out unchanged, to standard output on success and to standard error
    /// on failure, so a caller can tell the two apart by stream.
    /// </summary>
    public static void WriteUpdateOutputInfo(string payload)
    {
        WriteInfo(payload);
    }

    public static void WriteUpdateOutputError(string payload)
    {
        WriteError(payload);
    }
}
