/*
 * View model for the welcome page: it shows the product name, version and license, and it enables
 * the install command only after the license box is checked. The name and version come from the
 * latest release in the cache and are refreshed on each progress change the cache reports. Errors
 * from the install command are logged and shown as an error modal on the shared app state.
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

namespace Solvelia.Installer.AppStart.Wpf.Controls;

internal class WelcomeControlVm : VmBase 
{

	/// <summary>
	/// Shows the fetching-data message until a progress change arrives with a status other than
	/// RequestStarted.
	/// </summary>
	private string _productName = ResourceExtension.GetMessage(MessageCodes.FetchingData);

	private readonly AppState _appState;

	private readonly CoreCache _cache;

	private bool _licenseIsChecked;
	private bool _installButtonIsEnabled;

	private SpLatestReleaseDto LatestRelease => _cache.LatestRelease;

	public string ProductName => _productName;

	public string Version => GetVersionString();

	public string Source => "https://wiki.solvelia.example/VPN/VPN-Client";

	public string Changelog => "https://wiki.solvelia.example/VPN/Changelog";

	/// <summary>
	/// Each read builds a new view model, which loads the license text again.
	/// </summary>
	public VmBase LicenseContent => new LicenseControlVm();

	public bool LicenseIsChecked
	{
		get
		{
			return _licenseIsChecked;
		}
		set
		{
			_licenseIsChecked = value;
			OnPropertyChanged("LicenseIsChecked");
			// Checking the license is the only thing here that enables the install button;
			// unchecking it disables the button again.
			InstallButtonIsEnabled = _licenseIsChecked;
		}
	}

	public bool InstallButtonIsEnabled
	{
		get
		{
			return _installButtonIsEnabled;
		}
		set
		{
			_installButtonIsEnabled = value;
			OnPropertyChanged("InstallButtonIsEnabled");
		}
	}

	public Visibility InformationIsVisible => Visibility.Visible;

	public ICommand InstallCommand { get; }

	public WelcomeControlVm(AppState appState, CoreCache cache, Func<Action<Exception>, ICommand> acceptCommand)
	{
		_appState = appState;
		_cache = cache;
		InstallCommand = acceptCommand(ExceptionCallback);
		Initialize();
	}

	private void Initialize()
	{
		RegisterEvents();
	}

	private void RegisterEvents()
	{
		_cache.ProgressChanged += OnProgressChanged;
	}

	private void UnregisterEvents()
	{
		_cache.ProgressChanged -= OnProgressChanged;
	}

	private void OnProgressChanged()
	{
		// While the request is still running, the name is left as it is; afterwards, an empty
		// release name shows the Unknown message.
		if(_cache.Progress.Status != ProgressStatus.RequestStarted) 
		{ 
			_productName = ((LatestRelease.name.Length) > 0 ? LatestRelease.name : ResourceExtension.GetMessage(MessageCodes.Unknown)); 
		}
		OnPropertyChanged("ProductName"); OnPropertyChanged("Version"); OnPropertyChanged("Source"); OnPropertyChanged("LatestRelease"); OnPropertyChanged("InformationIsVisible");
	}

	/// <summary>
	/// The modal's close command logs its own failures and does not open another modal.
	/// </summary>
	private void ExceptionCallback(Exception ex) 
	{ FileLogger.LogException(ex); _appState.CurrentModal = new ErrorMessageModalVm(() => new CloseModalCommand(_appState, FileLogger.LogException), ErrorTypes.ERROR_FAILURE, ex.Message); }

	private string GetVersionString()
	{
		// Without a tag, the version is empty; otherwise it is the tag plus the architecture, e.g.
		// tag T on ARM64 gives "T (arm64)".
		if(string.IsNullOrEmpty(LatestRelease.tag_name))
		{
			return string.Empty;
		}

		string architecture = _cache.IsArm64 ? "(arm64)" : "(x64)";
		return LatestRelease.tag_name + " " + architecture;
	}

	public override void Dispose() 
	{ 
		UnregisterEvents(); base.Dispose(); 
	}
}
