using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.ValueObjects;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Utils;
using Solvelia.Installer.AppStart.Wpf.Extensions;
using System;
using System.IO;

namespace Solvelia.Installer.AppStart.Core.Caches
{
    /// <summary>
    /// Cache for managing core data and operations
    /// </summary>
    public class CoreCache : CacheBase
    {
        #region field variables

        private bool _importConfig = false;
        private bool _applyEnrollment = false;
        private bool _isSystemImport = false;
        private string _tempPath = String.Empty;
        private string _portableExtractionPath = String.Empty;
        private string _vpnConfigPath = String.Empty;
        private string _portableExePath = String.Empty;
        private string _enrollmentToken = String.Empty;
        private string _enrollmentTokenPath = String.Empty;
        #endregion

        #region properties

        /// <summary>
        /// Temp path of the VPN installation
        /// </summary>
        /// <example>..\AppData\Local\Temp\{660A34AC-FCF7-4DB4-A967-AA2409727D6C}</example>
        public string TempPath => _tempPath;

        /// <summary>
        /// Path of the portable extraction
        /// </summary>
        /// <example>C:\Users\XY\Downloads</example>
        public string PortableExtractionPath => _portableExtractionPath;

        /// <summary>
        /// Path of the VPN configuration
        /// </summary>
        public string VpnConfigPath => _vpnConfigPath;

        /// <summary>
        /// Path of the portable VPN executable
        /// </summary>
        public string PortableExePath => _portableExePath;

        /// <summary>
        /// Config import possible
        /// </summary>
        public bool ImportConfig => _importConfig;

        /// <summary>
        /// Enrollment apply possible
        /// </summary>
        public bool ApplyEnrollment => _applyEnrollment || _enrollmentToken.Length > 0;

        /// <summary>
        /// Enrollment token
        /// </summary>
        public string EnrollmentToken => _enrollmentToken;

        /// <summary>
        /// Enrollment token path
        /// </summary>
        public string EnrollmentTokenPath => _enrollmentTokenPath;

        /// <summary>
        /// Is system import
        /// </summary>
        public bool IsSystemImport => _isSystemImport;

        #endregion

        #region events

        /// <summary>
        /// Occurs when ApplicationType value is changed
        /// </summary>
        public event Action ApplicationTypeChanged;

        /// <summary>
        /// Occurs when portable download path is changed
        /// </summary>
        public event Action PortableDownloadPathChanged;

        #endregion

        #region private methods

        /// <summary>
        /// Logs the current state of the cache
        /// </summary>
        private void LogCacheState()
        {
            // Any exception while reading or logging state is caught here, so disposal does not
            // fail because of logging.
            try
            {
                FileLogger.LogInfo("------------------- Exit results -------------------");

                FileLogger.LogInfo($"IsArm64 = {IsArm64}");
                FileLogger.LogInfo($"RequestUrl = {RequestUrl}");
                FileLogger.LogInfo($"StartupType = {StartupType}");
                FileLogger.LogInfo($"ApplicationType = {ApplicationType}");
                FileLogger.LogInfo($"TempPath = {(String.IsNullOrEmpty(TempPath) ? "Not set" : TempPath)}");
                FileLogger.LogInfo($"FilePath = {(String.IsNullOrEmpty(FilePath) ? "Not set" : FilePath)}");
                FileLogger.LogInfo($"LocalExePath = {LocalExePath}");
                FileLogger.LogInfo($"PortableExePath = {(String.IsNullOrEmpty(PortableExePath) ? "Not set" : PortableExePath)}");
                FileLogger.LogInfo($"PortableExtractionPath = {(String.IsNullOrEmpty(PortableExtractionPath) ? "Not set" : PortableExtractionPath)}");
                FileLogger.LogInfo($"ImportConfig = {ImportConfig}");
                FileLogger.LogInfo($"VpnConfigPath = {(String.IsNullOrEmpty(VpnConfigPath) ? "Not set" : VpnConfigPath)}");
                FileLogger.LogInfo($"ApplyEnrollment = {ApplyEnrollment}");
                // Only whether a token is present gets logged, never the token value itself.
                FileLogger.LogInfo($"EnrollmentToken = {(String.IsNullOrEmpty(EnrollmentToken) ? "Not set" : "Set")}");
                FileLogger.LogInfo($"EnrollmentTokenPath = {(String.IsNullOrEmpty(EnrollmentTokenPath) ? "Not set" : EnrollmentTokenPath)}");
                FileLogger.LogInfo($"IsSystemImport = {IsSystemImport}");
                FileLogger.LogInfo($"LocalVersion = {(String.IsNullOrEmpty(LocalVersion) ? "Not set" : LocalVersion)}");
                FileLogger.LogInfo($"VersionStatus = {VersionStatus}");
                FileLogger.LogInfo($"Progress Status = {Progress.Status}");
                FileLogger.LogInfo($"Progress MessageCode = {Progress.StatusCode}");
                FileLogger.LogInfo($"InstallerAssets Count: {InstallerAssets.Count}");

                for (int i = 0; i < InstallerAssets.Count; i++)
                {
                    InstallerAsset<SpAssetDto> asset = InstallerAssets[i];
                    // The asset number is 1-based for the log, so index 0 is shown as "Asset 1".
                    FileLogger.LogInfo($"Asset {i + 1}: Type = {asset.AssetType}");
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                FileLogger.LogError("Failed to log cache state");
            }
        }

        /// <summary>
        /// Gets the download path of portable installation
        /// </summary>
        /// <returns>Path of the download folder or the default temp path if not found</returns>
        private static string GetDownloadPath()
        {
            try
            {
                // The fallback below is used only if resolving the profile folder throws. Example:
                // a profile at C:\Users\name gives C:\Users\name\Downloads.
                string userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(userProfilePath, "Downloads");
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                // This folder is only returned, not created here.
                return Path.Combine(Path.GetTempPath(), "Solvelia");
            }
        }

        #endregion

        #region overridden logic

        /// <summary>
        /// Set current exit code
        /// </summary>
        /// <param name="exitCode">the exit code</param>
        public override void SetExitCode(ExitCodes exitCode)
        {
            // Failed config imports and failed enrollments are reported as SUCCESS, so the process
            // exit code does not show them as failures. Every other code is passed through
            // unchanged.
            if (exitCode == ExitCodes.ERROR_IMPORT_FAILED || exitCode == ExitCodes.ERROR_ENROLLMENT_FAILED)
            { 
                base.SetExitCode(ExitCodes.SUCCESS);
                return;
            }
            base.SetExitCode(exitCode);
        }

        /// <summary>
        /// Sets the application type and notifies listeners
        /// </summary>
        /// <param name="applicationType">the application type</param>
        public override void SetApplicationType(ApplicationType applicationType)
        {
            base.SetApplicationType(applicationType);
            // Listeners are notified after the base value is stored, so they read the new
            // application type.
            ApplicationTypeChanged?.Invoke();
        }

        /// <summary>
        /// Initialize the temp path for installation/portable-generation
        /// </summary>
        public void InitTempPath()
        {
            // The "B" format wraps the GUID in braces, so each call gets its own folder such as
            // Temp\{...}. A second call replaces _tempPath with a new folder.
            string uniqueTempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("B"));

            // CreateDirectory does not throw if the folder already exists.
            Directory.CreateDirectory(uniqueTempFolder);

            _tempPath = uniqueTempFolder;

            FileLogger.LogInfo($"Current temp path '{_tempPath}'");
        }

        /// <summary>
        /// Initialize specific module for core operations
        /// </summary>
        public override void Initialize()
        {
            // Initialize config import or default import
            if (FileLocator.ConfigFolderExists())
            {
                // Import is enabled only when the config folder exists and its path is non-empty.
                _vpnConfigPath = FileLocator.GetConfigFolderPath();
                _importConfig = !String.IsNullOrEmpty(_vpnConfigPath);
            }

            // Initialize enrollment
            if (FileLocator.TokenFileExists())
            {
                // Enrollment is enabled only when the token file exists and its path is non-empty.
                // A token set directly through SetEnrollmentToken also enables ApplyEnrollment.
                _enrollmentTokenPath = FileLocator.GetTokenFilePath();
                _applyEnrollment = !String.IsNullOrEmpty(_enrollmentTokenPath);
            }

            // The import and enrollment state is filled in before the base initialization runs.
            base.Initialize();
        }

        public void InitializePortablePath()
        {
            // The path must first pass the allowed-path check and then exist on disk. Either
            // failure is logged and then raised as an InvalidOperationException with a localized
            // message.
            if (!PathChecker.PortablePathAllowed(_portableExtractionPath))
            {
                FileLogger.LogError($"Portable extraction path is not rooted: '{_portableExtractionPath}'");
                throw new InvalidOperationException(ResourceExtension.GetMessage(MessageCodes.InvalidPortablePath, _portableExtractionPath));
            }

            if (!Directory.Exists(_portableExtractionPath))
            {
                FileLogger.LogError($"'{_portableExtractionPath}' doesn't exists");
                throw new InvalidOperationException(ResourceExtension.GetMessage(MessageCodes.NotExistingPortablePath, _portableExtractionPath));
            }

            FileLogger.LogInfo($"Successfully initialized portable path = '{_portableExtractionPath}'");
        }

        /// <summary>
        /// Initialize portable path
        /// </summary>
        public void InitializePortableExtractionPath()
        {
            // This sets the default without raising PortableDownloadPathChanged, unlike
            // SetPortableExtractionPath.
            _portableExtractionPath = GetDownloadPath();
        }

        /// <summary>
        /// Sets the portable extraction path
        /// </summary>
        public void SetPortableExtractionPath(string filePath)
        {
            _portableExtractionPath = filePath;
            // Listeners are notified after the field is updated, even if the value did not change.
            PortableDownloadPathChanged?.Invoke();
        }

        /// <summary>
        /// Sets the portable vpn executable path
        /// </summary>
        public void SetPortableExePath(string filePath)
        {
            _portableExePath = filePath;
        }

        /// <summary>
        /// Sets the enrollment token
        /// </summary>
        /// <param name="token"></param>
        public void SetEnrollmentToken(string token)
        {
            // ApplyEnrollment reads this token's Length, so the token is expected to be a non-null
            // string.
            _enrollmentToken = token;
        }

        /// <summary>
        /// Sets the system import
        /// </summary>
        public void SetSystemImport(bool isSystem)
        {
            _isSystemImport = isSystem;
        }

        /// <summary>
        /// Dispose common cached data
        /// </summary>
        public override void Dispose()
        {
            // Disposal here only writes the exit-state log.
            LogCacheState();
        }

        #endregion
    }
}
