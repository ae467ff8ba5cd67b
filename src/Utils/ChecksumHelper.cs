using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace Solvelia.Installer.AppStart.Utils;

/// <summary>
/// Compares a file's SHA-256 with a release digest such as "sha256:&lt;hex&gt;".
/// </summary>
public static class ChecksumHelper
{
    private const string DIGEST_PREFIX = "sha256:";

    /// <summary>
    /// Throws unless the file's SHA-256 matches the digest.
    /// </summary>
    public static void VerifyFileChecksum(string filePath, string digest)
    {
        string expected = digest.StartsWith(DIGEST_PREFIX, StringComparison.OrdinalIgnoreCase) ? digest.Substring(DIGEST_PREFIX.Length) : digest;

        using FileStream stream = File.OpenRead(filePath);
        string actual = Convert.ToHexString(SHA256.HashData(stream));

        if (!actual.Equals(expected, StringComparison.OrdinalIgnoreCase))
            throw new SecurityException($"Checksum differs, expected '{expected}' got '{actual}'");
    }

    /// <summary>
    /// Like VerifyFileChecksum, and throws for a missing file.
    /// </summary>
    public static void CheckFileChecksum(string filePath, string digest)
    {
        if (!File.Exists(filePath))
            throw new FileNotFoundException("File doesn't exists", filePath);

        VerifyFileChecksum(filePath, digest);
    }
}
