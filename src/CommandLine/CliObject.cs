/*
 * Carries the result of one CliParser.Parse call to the App and the initializers; its string
 * values start empty, never null.
 */
namespace Solvelia.Installer.AppStart.CommandLine;

internal class CliObject
{
    public StartupType Startup { get; set; }
    
    public CliType Type { get; set; }

    public string Value0 { get; set; } = string.Empty;

    public string Value1 { get; set; } = string.Empty;
    
    public bool LicenseAccepted { get; set; }
    
    public bool ShowLicense { get; set; }
    
    public bool IsSystemImport { get; set; }
    
    public string ErrorMessage { get; set; } = string.Empty;
}
