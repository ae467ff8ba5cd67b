using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Utils;

/// <summary>
/// Clears data that is no longer needed.
/// </summary>
public static class DataWiper
{
    /// <summary>
    /// Zeroes the array in place; it stays usable, so a buffer can be cleared after each chunk.
    /// </summary>
    public static void ClearByteArray(ref byte[] bytes)
    {
        Array.Clear(bytes);
    }

    /// <summary>
    /// Removes a used file, such as an installed setup.
    /// </summary>
    public static void ClearFile(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }
}
