using Newtonsoft.Json;
using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Registry;
using Solvelia.Installer.AppStart.Core.ValueObjects;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Solvelia.Installer.AppStart.Core.Caches
{
    public abstract class CacheBase
    {
        #region Static
        private static string InternalGetLocalExePath()
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Solvelia VPN Client", "Solvelia VPN Client.exe");
        }
        #endregion
        #region Fields
        private string _machineId = string.Empty;
        private bool _isArm;
        private string _filePath = string.Empty;
        private StartupType _startupType;
        private ApplicationType _applicationType;
        private VersionStatus _versionStatus;
        private ExitCodes _exitCode;
        private string _localVersion = string.Empty;
        private SpLatestReleaseDto _latestRelease = new SpLatestReleaseDto();

        private readonly List<InstallerAsset<SpAssetDto>> _installerAssets = new();
        private readonly InstallerProgress _progress = new();
        #endregion
        #region Properties
        /// <summary>
        /// Gets machine id
        /// </summary>
        public string MachineId
        {
            get { return _machineId; }
        }
        /// <summary>
        /// Indicates that code will bypass real downloading of files for testing purpose
        /// </summary>
        public bool IsDebug
        {
#if DEBUG
            get { return true; }
#else
            get { return false; }
#endif
        }
        /// <summary>
        /// Gets request url; the environment variable INSTALLER_RELEASE_URL, when set, replaces it
        /// </summary>
        public string RequestUrl
        {
            get
            {
                string? releaseUrl = Environment.GetEnvironmentVariable("INSTALLER_RELEASE_URL");
                return string.IsNullOrEmpty(releaseUrl) ? "https://vpn-client.solvelia.de/v1/solvelia/vpn-client-releases/latest" : releaseUrl;
            }
        }
        /// <summary>
        /// Indicates that application is running on Arm64 architecture
        /// </summary>
        public bool IsArm64
        {
            get { return _isArm; }
        }
        /// <summary>
        /// Filepath to downloaded application
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
        }
        /// <summary>
        /// Gets the startup type
        /// </summary>
        public StartupType StartupType
        {
            get { return _startupType; }
        }
        /// <summary>
        /// Get the application type
        /// </summary>
        public ApplicationType ApplicationType
        {
            get { return _applicationType; }
        }
        /// <summary>
        /// Gets the version status of the local client
        /// </summary>
        public VersionStatus VersionStatus
        {
            get { return _versionStatus; }
        }
        /// <summary>
        /// The exit code that is setted when problem occurs during the process
        /// </summary>
        public int ExitCode
        {
            get { return (int)_exitCode; }
        }
        /// <summary>
        /// Gets local executable path of the solvelia vpn client
        /// </summary>
        public string LocalExePath
        {
            get { return InternalGetLocalExePath(); }
        }
        /// <summary>
        /// Gets the local version of the solvelia vpn client
        /// </summary>
        public string LocalVersion
        {
            get { return _localVersion; }
        }
        /// <summary>
        /// Gets latest release of the solvelia vpn client
        /// </summary>
        public SpLatestReleaseDto LatestRelease
        {
            get { return _latestRelease; }
        }
        /// <summary>
        /// Gets avaliable file types, that will be downloaded
        /// </summary>
        public List<InstallerAsset<SpAssetDto>> InstallerAssets
        {
            get { return _installerAssets; }
        }
        /// <summary>
        /// Gets progress value object
        /// </summary>
        public InstallerProgress Progress
        {
            get { return _progress; }
        }
        #endregion
        #region Public
        /// <summary>
        /// Initializes machine id in cache
        /// </summary>
        public virtual void Initialize()
        {
            _machineId = HKLMReader.GetMachineId();
        }
        /// <summary>
        /// Sets whether the ARM or X64 architecture is used
        /// </summary>
        /// <param name="isArm"></param>
        public void InitializeArch(bool isArm)
        {
            _isArm = isArm;
        }
        /// <summary>
        /// Sets the file path after download happened
        /// </summary>
        /// <param name="filePath"></param>
        public void SetFilePath(string filePath)
        {
            _filePath = filePath;
        }
        /// <summary>
        /// Sets the error code <see cref="ExitCodes"/>
        /// </summary>
        /// <param name="exitCode"></param>
        public virtual void SetExitCode(ExitCodes exitCode)
        {
            _exitCode = exitCode;
        }
        /// <summary>
        /// Sets the type of the application
        /// </summary>
        /// <param name="applicationType"></param>
        public virtual void SetApplicationType(ApplicationType applicationType)
        {
            _applicationType = applicationType;
        }
        /// <summary>
        /// Sets the startup type
        /// </summary>
        /// <param name="startupType"></param>
        public void SetStartupType(StartupType startupType)
        {
            _startupType = startupType;
        }
        /// <summary>
        /// Sets version state
        /// </summary>
        /// <param name="versionStatus"></param>
        public void SetLocalState(VersionStatus versionStatus)
        {
            _versionStatus = versionStatus;

            if (versionStatus == VersionStatus.Installed)
                NewestVersionInstalled?.Invoke();
        }
        /// <summary>
        /// Sets the lokal version
        /// </summary>
        /// <param name="version"></param>
        public void SetLocalVersion(string version)
        {
            _localVersion = version;
        }
        /// <summary>
        /// Sets the latest release object
        /// </summary>
        /// <param name="responseBytes"></param>
        public void SetLatestRelease(ref byte[] responseBytes)
        {
            try
            {
                string response = Encoding.UTF8.GetString(responseBytes);
                _latestRelease = JsonConvert.DeserializeObject<SpLatestReleaseDto>(response);
            }
            finally
            {
                DataWiper.ClearByteArray(ref responseBytes);
            }
        }
        /// <summary>
        /// Sets the installer progress
        /// </summary>
        public void SetProgress(ProgressStatus progressStatus, MessageCodes messageCode, Exception? ex = null)
        {
            _progress.Status = progressStatus;
            _progress.StatusCode = messageCode;
            _progress.Exception = ex;
            _progress.SetOverallProgress(0);

            ProgressChanged?.Invoke();
        }

        /// <summary>
        /// Adds asset to the installer assets list
        /// </summary>
        /// <param name="asset"></param>
        public void AddInstallerAssets(InstallerAsset<SpAssetDto> asset)
        {
            _installerAssets.Add(asset);
        }

        /// <summary>
        /// Gets the installer asset
        /// </summary>
        /// <param name="assetType"></param>
        /// <returns></returns>
        public SpAssetDto GetAsset(AssetType assetType)
        {
            foreach (var asset in _installerAssets)
            {
                if(asset.AssetType == assetType)
                    return asset.Asset;
            }

            return new SpAssetDto();
        }
        /// <summary>
        /// Dispose cache values
        /// </summary>
        public abstract void Dispose();
        #endregion
        #region Actions
        public event Action ProgressChanged;
        public event Action NewestVersionInstalled;
        #endregion
    }
}
