namespace Solvelia.Installer.AppStart.Core.Enums;

/// <summary>
/// Kinds of release assets, told apart by file name.
/// </summary>
public enum AssetType
{
    X64,
    Arm64,
    ZipX64,
    ZipArm64,
    Msi
}
