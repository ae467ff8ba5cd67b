/*
 * View model for choosing between the setup and the portable install, reading and writing the
 * choice and the extraction path straight through to the shared cache. It listens to the cache's
 * path-changed event so the bound path refreshes when the cache changes it, and it stops listening
 * on Dispose. Command errors are logged and shown as an error modal.
 */
using System;
using System.Windows.Input;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Wpf.Commands;
using Solvelia.Installer.AppStart.Wpf.Controls.Modals;
using Solvelia.Installer.AppStart.Wpf.States;
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Items;

internal class ApplicationTypeControlVm : VmBase 
{

	private readonly CoreCache _coreCache;

	private readonly AppState _appState;

	/// <summary>
	/// Derived from PortableIsChecked, so that setter raises the change for both.
	/// </summary>
	public bool PortablePathIsVisible => PortableIsChecked;

	public string PortablePath 
	{ 
		get { return _coreCache.PortableExtractionPath; } 
		set 
		{ 
			_coreCache.SetPortableExtractionPath(value); 
			OnPropertyChanged("PortablePath"); 
		} 
	}

	public bool PortableIsChecked 
	{ 
		get 
		{ 
			return _coreCache.ApplicationType == ApplicationType.SslVpnPortable; 
		} 
		set 
		{ 
			// Checked selects the portable type and unchecked the setup type; no other type can be
			// set from here.
			_coreCache.SetApplicationType(value ? ApplicationType.SslVpnPortable : ApplicationType.SslVpnSetup);
			OnPropertyChanged("PortableIsChecked"); 
			OnPropertyChanged("PortablePathIsVisible"); 
		} 
	}

	public ICommand OpenDirectoryPathDialogCommand { get; }

	public ApplicationTypeControlVm(CoreCache coreCache, AppState appState, Func<Action<Exception>, ICommand> openFolderDialogCommand)
	{
		// The extraction path is initialized before any binding reads PortablePath, and the dialog
		// command is built with this class's error callback.
		_coreCache = coreCache; _coreCache.InitializePortableExtractionPath(); _appState = appState; OpenDirectoryPathDialogCommand = openFolderDialogCommand(ExceptionCallback); RegisterEvents();
	}

	private void ExceptionCallback(Exception ex) 
	{ FileLogger.LogException(ex); _appState.CurrentModal = new ErrorMessageModalVm(() => new CloseModalCommand(_appState, FileLogger.LogException), ErrorTypes.ERROR_FAILURE, ex.Message); }

	private void RegisterEvents()
	{
		_coreCache.PortableDownloadPathChanged += OnPortablePathChanged;
	}

	private void OnPortablePathChanged()
	{
		OnPropertyChanged("PortablePath");
	}

	private void UnregisterEvents()
	{
		_coreCache.PortableDownloadPathChanged -= OnPortablePathChanged;
	}

	public override void Dispose() 
	{ 
		UnregisterEvents(); base.Dispose(); 
	}
}
