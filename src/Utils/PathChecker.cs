using System.IO;

namespace Solvelia.Installer.AppStart.Utils;

public static class PathChecker
{
    /// <summary>
    /// A portable copy goes only to a non-blank, rooted path.
    /// </summary>
    public static bool PortablePathAllowed(string path)
    {
        return !string.IsNullOrWhiteSpace(path) && Path.IsPathRooted(path);
    }
}
