/*
 * Verifies an extracted portable package. It finds an executable under the extraction path, stores
 * that path in the cache and checks the file's certificate through VerifyBase. Progress moves from
 * PortableVerifyStarted to PortableVerifyCompleted. Any exception, including finding no
 * executable, becomes ERROR_VERIFY_FAILED and an Error status.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Core.Services;

internal class PortableVerifyService : VerifyBase
{
    private readonly SpLogger _logger;
    private readonly CoreCache _cache;

    public PortableVerifyService(SpLogger spLogger, CoreCache cache)
    {
        _logger = spLogger;
        _cache = cache;
    }

    /// <summary>
    /// Searches all subfolders and returns the first match the enumeration yields; when there are
    /// several executables, which one is chosen depends on that order.
    /// </summary>
    private string FindFirstExePath()
    {
        foreach (string file in Directory.EnumerateFiles(_cache.PortableExtractionPath, "*.exe", SearchOption.AllDirectories))
        {
            _logger.LogInfo("Found '" + file + "'");
            return file;
        }
        throw new FileNotFoundException(".exe file doesn't exists.");
    }

    public void Verify()
    {
        try
        {
            _logger.LogInfo("Starting portable files verification, file certificates will be compared");
            _cache.SetProgress(ProgressStatus.PortableVerifyStarted, MessageCodes.VerifyStarted);
            string path = FindFirstExePath();
            // The path is stored before the certificate check, so the cache holds it even when the
            // check fails.
            _cache.SetPortableExePath(path);
            CheckFileCertificate(path, _cache.IsDebug);
            _logger.LogInfo("Portable files verification completed successfully");
            _cache.SetProgress(ProgressStatus.PortableVerifyCompleted, MessageCodes.VerifyCompleted);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
            _logger.LogError("Portable verification process failed");
            _cache.SetExitCode(ExitCodes.ERROR_VERIFY_FAILED);
            _cache.SetProgress(ProgressStatus.Error, MessageCodes.VerifyFailed, ex);
        }
    }
}
