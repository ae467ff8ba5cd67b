namespace Solvelia.Installer.AppStart.Core.Enums;

/// <summary>
/// What gets installed: the setup or the portable copy. The other names are aliases under which
/// callers set or read the same two values.
/// </summary>
public enum ApplicationType
{
    SslVpn,
    SslVpnPortable,
    SslVpnSetup = SslVpn,
    SilentInstaller = SslVpn,
    SilentPortable = SslVpnPortable,
    Local = SslVpn
}
