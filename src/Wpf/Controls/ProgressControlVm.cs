/*
 * Keeps the install progress panel in step with a shared cache. The constructor places an
 * application-type chooser in the ErrorMessage slot and subscribes to the cache's progress,
 * application-type and newest-version events. On each event it updates the button text, the
 * button's enabled state, the command and the view model in that slot, then raises change
 * notifications. Progress values, version status and release data are read live from the cache, so
 * the view only sees them when the matching notification is raised. Commands come from factory
 * delegates given ExceptionCallback, and Dispose removes the event handlers.
 */
using Solvelia.Installer.AppStart.Contracts.DTOs.Portal;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Wpf.Commands;
using Solvelia.Installer.AppStart.Wpf.Controls.Items;
using Solvelia.Installer.AppStart.Wpf.Controls.Modals;
using Solvelia.Installer.AppStart.Wpf.Extensions;
using Solvelia.Installer.AppStart.Wpf.States;
using System;
using System.Windows;
using System.Windows.Input;

namespace Solvelia.Installer.AppStart.Wpf.Controls
{
    internal class ProgressControlVm : VmBase
    {
        #region Fields

        private readonly AppState _appState;
        private readonly CoreCache _cache;
        /// <summary>
        /// Each factory takes ExceptionCallback and returns a command. The factories are kept so
        /// InstallCommand can be rebuilt whenever the application type changes.
        /// </summary>
        private readonly Func<Action<Exception>, ICommand> _installCommand;
        private readonly Func<Action<Exception>, ICommand> _portableCommand;
        private readonly Func<Action<Exception>, ICommand> _openFolderDialogCommand;

        private VmBase _errorMessage;
        /// <summary>
        /// Stays until a progress change with a status other than RequestStarted replaces it with
        /// the release name or the Unknown text.
        /// </summary>
        private string _productName = MessageCodes.FetchingData.GetMessage();
        private string _installButtonText = MessageCodes.UIButtonInstall.GetMessage();

        private bool _installButtonIsEnabled = true;
        #endregion Fields


        #region Properties

        /// <summary>
        /// Read from the cache on every access, so each use sees the cache's current release.
        /// </summary>
        private SpLatestReleaseDto LatestRelease => _cache.LatestRelease;

        public string ProductName => _productName;

        /// <summary>
        /// Recomputed on each read from the release tag and architecture; see GetVersionString.
        /// </summary>
        public string Version => GetVersionString();

        public string Source => "https://wiki.vpnvendor.example/VPN/VPN-Client";

        public string Changelog => "https://wiki.vpnvendor.example/VPN/Changelog";

        public VmBase ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // As in AppState, the replaced view model is disposed so it leaves the cache's events.
                _errorMessage?.Dispose();
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public string InstallButtonText
        { 
            get => _installButtonText;
            set
            {
                _installButtonText = value;
                OnPropertyChanged(nameof(InstallButtonText));
            } 
        }

        public double Progress => _cache.Progress.OverallProgress;

        public bool IsIndeterminate => _cache.Progress.IsIndeterminate;

        public string ProgressText => _cache.Progress.ProgressText;

        public Visibility NotIsInstalled
        {
            get
            {
                return _cache.VersionStatus == VersionStatus.Installed ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public Visibility IsInstalled
        {
            get
            {
                return _cache.VersionStatus == VersionStatus.Installed ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility InformationIsVisible => Visibility.Visible;

        /// <summary>
        /// True only for None, RequestStarted and RequestCompleted. These are the same three
        /// statuses for which HandleMessage refreshes only the progress text.
        /// </summary>
        public bool ProgressStarted => _cache.Progress.Status == ProgressStatus.None || _cache.Progress.Status == ProgressStatus.RequestStarted || _cache.Progress.Status == ProgressStatus.RequestCompleted;

        public bool InstallButtonIsEnabled 
        {
            get => _installButtonIsEnabled;
            set
            {
                _installButtonIsEnabled = value;
                OnPropertyChanged(nameof(InstallButtonIsEnabled));
            }
        }

        public ICommand InstallCommand { get; private set; }

        #endregion Properties


        #region Ctor

        public ProgressControlVm(AppState appState, CoreCache cache, Func<Action<Exception>, ICommand> installCommand, Func<Action<Exception>, ICommand> portableCommand, Func<Action<Exception>, ICommand> openFolderDialogCommand)
        {
            _appState = appState;
            _cache = cache;
            _installCommand = installCommand;
            _portableCommand = portableCommand;
            _openFolderDialogCommand = openFolderDialogCommand;

            // Until ApplicationTypeChanged fires, the regular install command is used, whatever
            // the cache's current application type.
            InstallCommand = installCommand.Invoke(ExceptionCallback);

            // Runs last because the child view model it creates needs _openFolderDialogCommand,
            // and the subscribed handlers use every field.
            Initialize();
        }

        #endregion Ctor

        #region Methods

        private void RegisterEvents()
        {
            _cache.ProgressChanged += OnProgressChanged;
            _cache.ApplicationTypeChanged += OnApplicationTypeChanged;
            _cache.NewestVersionInstalled += OnNewestVersionInstalled;
        }

        private void UnregisterEvents()
        {
            _cache.ProgressChanged -= OnProgressChanged;
            _cache.ApplicationTypeChanged -= OnApplicationTypeChanged;
            _cache.NewestVersionInstalled -= OnNewestVersionInstalled;
        }

        private void Initialize()
        {
            // The chooser is the slot's first content. The first progress change replaces it, and
            // the ErrorMessage setter then disposes it.
            ErrorMessage = new ApplicationTypeControlVm(_cache, _appState, _openFolderDialogCommand);
            RegisterEvents();
        }

        private void ExceptionCallback(Exception ex)
        {
            FileLogger.LogException(ex);
            // The exception is logged before the modal is opened. The modal gets a factory for its
            // close command, and ERROR_FAILURE with the exception's message.
            _appState.CurrentModal = new ErrorMessageModalVm(() => { return new CloseModalCommand(_appState, FileLogger.LogException); }, ErrorTypes.ERROR_FAILURE, ex.Message);
        }

        private void HandleErrorMessage()
        {
            // Any error code other than ImportFailed is shown inline, and the button text changes
            // to the completed text. ImportFailed instead opens a warning modal and leaves the
            // slot and button text as they were. Both paths read Progress.Exception.Message, so an
            // Error status is expected to carry an exception.
            if (_cache.Progress.StatusCode != MessageCodes.ImportFailed)
            {
                InstallButtonText = MessageCodes.UIButtonInstallCompleted.GetMessage();
                ErrorMessage = new ErrorMessageControlVm(ErrorTypes.ERROR_FAILURE, _cache.Progress.StatusCode, _cache.Progress.Exception.Message);
            }
            else
                _appState.CurrentModal = new ErrorMessageModalVm(() => { return new CloseModalCommand(_appState, FileLogger.LogException); }, ErrorTypes.ERROR_WARNING, _cache.Progress.Exception.Message);
        }

        /// <summary>
        /// A successful inline message is shown even when the status code is EnrollmentFailed or
        /// ImportFailed. In that case a warning modal is added on top, and the exception message
        /// fills the code's %0 placeholder through GetMessage.
        /// </summary>
        private void HandleEnrollmentImportMessage()
        {
            InstallButtonText = MessageCodes.UIButtonInstallCompleted.GetMessage();
            ErrorMessage = new ErrorMessageControlVm(ErrorTypes.ERROR_SUCCESS, MessageCodes.UIUpToDate);

            if (_cache.Progress.StatusCode == MessageCodes.EnrollmentFailed || _cache.Progress.StatusCode == MessageCodes.ImportFailed)
                _appState.CurrentModal = new ErrorMessageModalVm(() => { return new CloseModalCommand(_appState, FileLogger.LogException); }, ErrorTypes.ERROR_WARNING, _cache.Progress.StatusCode.GetMessage(_cache.Progress.Exception.Message));
        }

        private void HandleMessage()
        {
            // The enabled state is updated first, for every status, before the status-specific
            // branches below.
            HandleInstallButtonIsEnabled(_cache.Progress.Status);

            // The field is set without its own notification because OnProgressChanged raises
            // ProductName afterwards. During RequestStarted the previous name is kept.
            if(_cache.Progress.Status != ProgressStatus.RequestStarted)
                _productName = LatestRelease.name.Length > 0 ? LatestRelease.name : MessageCodes.Unknown.GetMessage();

            if (_cache.Progress.Status == ProgressStatus.None || _cache.Progress.Status == ProgressStatus.RequestStarted || _cache.Progress.Status == ProgressStatus.RequestCompleted)
            {
                OnPropertyChanged(nameof(ProgressText));
            }
            else if (_cache.Progress.Status == ProgressStatus.Error)
            {
                HandleErrorMessage();
            }
            else if (_cache.Progress.Status == ProgressStatus.InstallationCompleted)
            {
                InstallButtonText = MessageCodes.UIButtonInstallCompleted.GetMessage();
                ErrorMessage = new ErrorMessageControlVm(ErrorTypes.ERROR_SUCCESS, MessageCodes.UIUpToDate);
            }
            else if (_cache.Progress.Status == ProgressStatus.PortableVerifyCompleted)
            {
                InstallButtonText = MessageCodes.UIButtonInstallCompleted.GetMessage();
                ErrorMessage = new ErrorMessageControlVm(ErrorTypes.ERROR_SUCCESS, MessageCodes.UIUpToDateProtable, _cache.PortableExtractionPath);
            }
            else if (_cache.Progress.Status == ProgressStatus.ImportConfigCompleted || _cache.Progress.Status == ProgressStatus.EnrollmentCompleted)
            {
                HandleEnrollmentImportMessage();
            }
            else
            {
                // Every status not matched above, such as the running download or verify steps,
                // swaps the slot to the feature set view.
                ErrorMessage = new FeatureSetControlVm(_cache);
            }
        }

        private void OnProgressChanged()
        {
            // Runs before the notifications so that bindings read the values HandleMessage has
            // just updated.
            HandleMessage();

            OnPropertyChanged(nameof(ProductName));
            OnPropertyChanged(nameof(Version));
            OnPropertyChanged(nameof(Source));
            OnPropertyChanged(nameof(LatestRelease));
            OnPropertyChanged(nameof(ProgressText));
            OnPropertyChanged(nameof(InformationIsVisible));
            OnPropertyChanged(nameof(ProgressStarted));
            OnPropertyChanged(nameof(Progress));
            OnPropertyChanged(nameof(IsIndeterminate));
        }

        private void OnApplicationTypeChanged()
        {
            // SslVpnPortable gets the portable command and label. Every other type restores the
            // regular install command and label. InstallCommand has a private setter with no
            // notification, so it is raised explicitly.
            if (_cache.ApplicationType == ApplicationType.SslVpnPortable)
            {
                InstallCommand = _portableCommand.Invoke(ExceptionCallback);
                InstallButtonText = MessageCodes.UIButtonInstallPortable.GetMessage();

                OnPropertyChanged(nameof(InstallCommand));
                OnPropertyChanged(nameof(Source));
            }
            else
            {
                InstallCommand = _installCommand.Invoke(ExceptionCallback);
                InstallButtonText = MessageCodes.UIButtonInstall.GetMessage();

                OnPropertyChanged(nameof(InstallCommand));
                OnPropertyChanged(nameof(Source));
            }
        }

        private void OnNewestVersionInstalled()
        {
            // The visibility of NotIsInstalled and IsInstalled follows the cache's VersionStatus, so
            // both properties are raised here.
            ErrorMessage = new ErrorMessageControlVm(ErrorTypes.ERROR_UPTODATE, MessageCodes.UIUpToDate);
            InstallButtonText = MessageCodes.UIButtonInstallCompleted.GetMessage();

            OnPropertyChanged(nameof(NotIsInstalled));
            OnPropertyChanged(nameof(IsInstalled));
        }

        private string GetVersionString()
        {
            // A null or empty tag gives an empty string, so no architecture suffix is shown on its
            // own. For example, tag "2.1.0" on an arm64 machine gives "2.1.0 (arm64)".
            if(string.IsNullOrEmpty(LatestRelease.tag_name))
                return string.Empty;

            var arch = _cache.IsArm64 ? "(arm64)" : "(x64)";
            return LatestRelease.tag_name + " " + arch;
        }

        /// <summary>
        /// The button is disabled only during the listed running steps. Every other status,
        /// including RequestStarted, Error and each completion status, enables it again.
        /// </summary>
        private void HandleInstallButtonIsEnabled(ProgressStatus progressStatus)
        {
            switch (progressStatus) {
                case ProgressStatus.InstallationStarted:
                case ProgressStatus.DownloadStarted:
                case ProgressStatus.PortableDownloadStarted:
                case ProgressStatus.ExtractingFilesStarted:
                case ProgressStatus.VerifyStarted:
                case ProgressStatus.PortableVerifyStarted:
                case ProgressStatus.ImportConfigStarted:
                case ProgressStatus.EnrollmentStarted:
                    InstallButtonIsEnabled = false;
                    break;
                default:
                    InstallButtonIsEnabled = true;
                    break;
            }
        }

        public override void Dispose()
        {
            // Removing the cache handlers first stops the cache from invoking this view model
            // after it is disposed.
            UnregisterEvents();
            base.Dispose();
        }

        #endregion Methods
    }
}
