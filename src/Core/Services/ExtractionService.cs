/*
 * Unpacks the downloaded zip into a folder under the portable extraction path and reports progress
 * through the shared cache. ExtractFiles first checks that the base folder and the zip exist. It
 * then narrows the cache's PortableExtractionPath to a subfolder named after the zip and extracts
 * there, and later steps read that narrowed path. Every failure is logged and becomes
 * ERROR_EXTRACTION_FAILED and an Error status instead of an exception.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Utils;

using System;
using System.IO;
using System.IO.Compression;

namespace Solvelia.Installer.AppStart.Core.Services;

public class ExtractionService
{
    private readonly SpLogger _logger;
    private readonly CoreCache _cache;

    public ExtractionService(SpLogger spLogger, CoreCache cache)
    {
        this._logger = spLogger;
        this._cache = cache;
    }

    private void CheckDirectories()
    {
        if (!Directory.Exists(this._cache.PortableExtractionPath))
            throw new DirectoryNotFoundException("Missing extration path for portable version.");
        if (!File.Exists(this._cache.FilePath))
            throw new FileNotFoundException("Missing downloaded .zip file in temp path");
    }

    /// <summary>
    /// Builds on the current PortableExtractionPath and replaces it, so it must run once per
    /// extraction; for example, a base of C:\Portable and a zip named client.zip give
    /// C:\Portable\client.
    /// </summary>
    private void InternalSetExtractionPath()
    {
        string fileNameWithoutExtension = FileLocator.GetFileNameWithoutExtension(this._cache.FilePath);
        string fileDestinationPath = Path.Combine(this._cache.PortableExtractionPath, fileNameWithoutExtension);
        if (string.IsNullOrWhiteSpace(fileDestinationPath))
            throw new ArgumentException("Failed set extration path");
        this._logger.LogInfo("Starting extraction from '" + this._cache.FilePath + "' to '" + fileDestinationPath + "'");
        this._cache.SetPortableExtractionPath(fileDestinationPath);
    }

    public void ExtractFiles()
    {
        try
        {
            // Order matters: the existence checks use the base path, and the next call replaces
            // that path.
            this.CheckDirectories();
            this.InternalSetExtractionPath();
            this._cache.SetProgress(ProgressStatus.ExtractingFilesStarted, MessageCodes.ExtractingFilesStarted);
            // Files that an earlier extraction left in the target folder are overwritten.
            ZipFile.ExtractToDirectory(this._cache.FilePath, this._cache.PortableExtractionPath, true);
            this._cache.SetProgress(ProgressStatus.ExtractingFilesCompleted, MessageCodes.ExtractingFilesCompleted);
        }
        catch (Exception ex)
        {
            this._logger.LogException(ex);
            this._cache.SetExitCode(ExitCodes.ERROR_EXTRACTION_FAILED);
            this._cache.SetProgress(ProgressStatus.Error, MessageCodes.ExtractingFilesFailed, ex);
        }
    }
}
