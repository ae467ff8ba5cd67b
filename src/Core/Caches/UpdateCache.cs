using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Updater;
using Solvelia.Installer.AppStart.Core.ValueObjects;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Utils;
using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Core.Caches
{
    /// <summary>
    /// Cache for managing updater data and operations
    /// </summary>
    public class UpdateCache : CacheBase
    {
        #region field variables

        private string _localDownloadPath = String.Empty;
        private int _processId = default;
        private UpgradeStatus _updateStatus;

        #endregion

        #region properties

        /// <summary>
        /// Local download path of the update package
        /// </summary>
        /// <example>C:\Program Files\Solvelia VPN Client\Updater</example>
        public string LocalDownloadPath => _localDownloadPath;

        /// <summary>
        /// Process identifier
        /// </summary>
        public int ProcessId => _processId;

        /// <summary>
        /// Update status
        /// </summary>
        public UpgradeStatus UpdateStatus => _updateStatus;

        #endregion

        #region private methods

        /// <summary>
        /// Logs the current state of the cache
        /// </summary>
        private void LogCacheState()
        {
            // Any exception while reading or logging state is caught here, so the status output in
            // Dispose is still written.
            try
            {
                FileLogger.LogInfo("------------------- Exit results -------------------");

                FileLogger.LogInfo($"IsArm64 = {IsArm64}");
                FileLogger.LogInfo($"RequestUrl = {RequestUrl}");
                FileLogger.LogInfo($"StartupType = {StartupType}");
                FileLogger.LogInfo($"ApplicationType = {ApplicationType}");
                FileLogger.LogInfo($"LocalExePath = {LocalExePath}");
                FileLogger.LogInfo($"LocalVersion = {(String.IsNullOrEmpty(LocalVersion) ? "Not set" : LocalVersion)}");
                FileLogger.LogInfo($"VersionStatus = {VersionStatus}");
                FileLogger.LogInfo($"Progress Status = {Progress.Status}");
                FileLogger.LogInfo($"Progress MessageCode = {Progress.StatusCode}");
                FileLogger.LogInfo($"InstallerAssets Count: {InstallerAssets.Count}");

                for (int i = 0; i < InstallerAssets.Count; i++)
                {
                    InstallerAsset<SpAssetDto> asset = InstallerAssets[i];
                    FileLogger.LogInfo($"Asset {i + 1}: Type = {asset.AssetType}");
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                FileLogger.LogError("Failed to log cache state");
            }
        }

        #endregion

        #region overridden logic

        /// <summary>
        /// Initialize specific module for updater operations
        /// </summary>
        public override void Initialize()
        {
            string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // On a 32-bit process under 64-bit Windows, ProgramFiles resolves to the x86 folder,
            // for example C:\Program Files (x86)\Solvelia VPN Client\Updater.
            _localDownloadPath = Path.Combine(programFilesPath, "Solvelia VPN Client", "Updater");
            base.Initialize();
        }

        /// <summary>
        /// Initialize process id to close solvelia client
        /// </summary>
        /// <param name="id"></param>
        public void InitializeProcessId(string id)
        {
            // A non-numeric or out-of-range id leaves _processId at its default of 0. It reports
            // an error on the console instead of throwing.
            if (int.TryParse(id, out int processId))
            {
                _processId = processId;
                return;
            }
            ConsoleManager.WriteError($"Failed initialize process id = {id}");
        }

        /// <summary>
        /// Set updater exit status
        /// </summary>
        public void SetUpdateStatus(UpgradeStatus status)
        {
            _updateStatus = status;
        }

        /// <summary>
        /// Dispose common cached data
        /// </summary>
        public override void Dispose()
        {
            LogCacheState();
            // The state is logged before the payload is built. The error text is empty when no
            // exception was recorded in Progress.
            string payload = UpdateOutputHandler.CreateOutput(UpdateStatus, LatestRelease.tag_name, Progress.Exception != null ? Progress.Exception.Message : String.Empty);

            // Only the Failed status goes to the error output. Every other status, including an
            // unset one, is written as info.
            if (UpdateStatus == UpgradeStatus.Failed)
            {
                ConsoleManager.WriteUpdateOutputError(payload);
                return;
            }

            ConsoleManager.WriteUpdateOutputInfo(payload);
        }

        #endregion
    }
}
