using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Utils;

/// <summary>
/// Finds the VPN configs and the enrollment token that are shipped beside the program.
/// </summary>
public static class FileLocator
{
    private const string CONFIG_FOLDER_NAME = "config";
    private const string TOKEN_FILE_NAME = "enrollment.token";

    public static string GetConfigFolderPath() => Path.Combine(AppContext.BaseDirectory, CONFIG_FOLDER_NAME);

    public static bool ConfigFolderExists() => Directory.Exists(GetConfigFolderPath());

    public static string GetTokenFilePath() => Path.Combine(AppContext.BaseDirectory, TOKEN_FILE_NAME);

    public static bool TokenFileExists() => File.Exists(GetTokenFilePath());

    public static string GetToken(string path) => File.ReadAllText(path).Trim();

    /// <summary>
    /// Copies the files of one folder into another, overwriting files of the same name.
    /// </summary>
    public static void CopyFiles(string sourcePath, string targetPath)
    {
        foreach (string file in Directory.GetFiles(sourcePath))
            File.Copy(file, Path.Combine(targetPath, Path.GetFileName(file)), true);
    }

    public static string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);
}
