/*
 * Imports a VPN configuration file by running the client executable with an /import argument, but
 * only when the cache's ImportConfig flag is set. It uses the installed executable for a local
 * application type and the portable one otherwise.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using System;

namespace Solvelia.Installer.AppStart.Core.Services
{
    internal class VpnConfigService : ProcessBase
    {
        private readonly CoreCache _cache;
        public VpnConfigService(SpLogger spLogger, CoreCache cache) : base(spLogger, cache)
        {
            _cache = cache;
        }
        /// <summary>
        /// Imports the specified configuration
        /// </summary>
        public void ImportConfig()
        {
            if (!_cache.ImportConfig)
            {
                _logger.LogInfo("ImportConfig flag is not set, skipping configuration import");
                return;
            }

            try
            {
                _logger.LogInfo("Starting configuration import...");

                // The path is wrapped in quotes so that a path with spaces reaches the client as
                // one argument.
                var args = "/import \"" + _cache.VpnConfigPath + "\"";
                var exePath = _cache.ApplicationType == ApplicationType.Local ? _cache.LocalExePath : _cache.PortableExePath;

                CheckProcessFile(exePath);

                _cache.SetProgress(ProgressStatus.ImportConfigStarted, MessageCodes.ImportStarted);
                ExecuteVPNProcess(exePath, args, ProgressStatus.ImportConfigCompleted, MessageCodes.ImportCompleted);

                _logger.LogInfo("Configuration import completed, with args = '" + args + "'");
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                _logger.LogWarning("Failed import configuration");

                // A failed import sets ERROR_IMPORT_FAILED, but its progress is
                // ImportConfigCompleted with the ImportFailed message, not an Error status.
                _cache.SetExitCode(ExitCodes.ERROR_IMPORT_FAILED);
                _cache.SetProgress(ProgressStatus.ImportConfigCompleted, MessageCodes.ImportFailed, ex);
            }
        }
    }
}
