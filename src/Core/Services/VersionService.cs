/*
 * Decides whether the installed client is current by reading the installed executable's file
 * version into the cache and comparing it with the latest release tag. GetAndSetLocalVersion must
 * run before CheckVersion, and the release must already be fetched. CheckVersion sets Installed,
 * which raises NewestVersionInstalled, or sets Update.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using System;
using System.Diagnostics;

namespace Solvelia.Installer.AppStart.Core.Services
{
    internal class VersionService
    {
        private readonly SpLogger _logger;
        private readonly CacheBase _cache;
        public VersionService(CacheBase cache)
        {
            _cache = cache;
            _logger = new SpLogger(cache);
        }
        /// <summary>
        /// Gets the local version and current status of the client
        /// </summary>
        public void GetAndSetLocalVersion()
        {
            try
            {
                _cache.SetProgress(ProgressStatus.LokalCheckStarted, MessageCodes.LokalCheckStarted);

                var fileVersion = FileVersionInfo.GetVersionInfo(_cache.LocalExePath);
                string localInstalledClientVersion = string.Format("{0}.{1}.{2}", fileVersion.FileMajorPart, fileVersion.FileMinorPart, fileVersion.FileBuildPart);

                _cache.SetLocalVersion(localInstalledClientVersion);

                _cache.SetProgress(ProgressStatus.LokalCheckCompleted, MessageCodes.LokalCheckCompleted);
            }
            catch (Exception)
            {
                // A missing executable is treated as not installed. LocalVersion keeps its
                // previous value, and the check still reports completion so the flow can go on.
                _logger.LogInfo("Failed read local version, vpn client is not installed");
                _cache.SetProgress(ProgressStatus.LokalCheckCompleted, MessageCodes.LokalCheckCompleted);
            }
        }
        /// <summary>
        /// Installing or updating the client depends on the current version of the client and our current version
        /// </summary>
        public void CheckVersion()
        {
            try
            {
                // Replace removes every 'v', so 'v1.2.3' becomes '1.2.3', and the cleaned tag is
                // written back into the cached release.
                if (_cache.LatestRelease.tag_name.StartsWith("v"))
                    _cache.LatestRelease.tag_name = _cache.LatestRelease.tag_name.Replace("v", string.Empty);

                var latestVersion = new Version(_cache.LatestRelease.tag_name);

                if (new Version(_cache.LocalVersion) >= latestVersion)
                {
                    _cache.SetLocalState(VersionStatus.Installed);
                    return;
                }

                _cache.SetLocalState(VersionStatus.Update);
            }
            catch (Exception ex)
            {
                // An empty LocalVersion makes the Version constructor throw, which ends up here
                // and leaves VersionStatus unchanged.
                _logger.LogException(ex);
                _logger.LogInfo("Failed read local version, vpn client is not installed");
            }
        }
    }
}
