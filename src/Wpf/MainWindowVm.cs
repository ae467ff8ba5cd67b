/*
 * The main window's view model exposes the current page and modal from a shared AppState. It turns
 * AppState's change events into PropertyChanged notifications for the bindings. The constructor
 * sets the welcome page before subscribing, and Dispose removes the subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Wpf.Controls;
using Solvelia.Installer.AppStart.Wpf.States;

namespace Solvelia.Installer.AppStart.Wpf;

class MainWindowVm : VmBase
{
    private readonly AppState _appState;

    public VmBase CurrentVm => _appState.CurrentVm;
    
    public VmBase CurrentModal => _appState.CurrentModal;
    
    public bool IsModalOpen => CurrentModal != null;
    
    /// <summary>
    /// Recomputed on every read.
    /// </summary>
    public string VersionText => GetProductVersion();
    
    public MainWindowVm(AppState appState, InstallerService installerService, PortableService portableService, Func<WelcomeControlVm> welcomeControlVm)
    {
        _appState = appState;
        // Runs before RegisterEvents, so this first assignment raises no PropertyChanged here;
        // bindings read CurrentVm directly when they first attach.
        _appState.CurrentVm = welcomeControlVm();
        RegisterEvents();
    }

    private static string GetProductVersion()
    {
        try
        {
            var version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            return $"{version?.Major}.{version?.Minor}.{version?.Build}";
        }
        catch
        {
            return string.Empty;
        }
    }
    
    private void RegisterEvents()
    {
        _appState.CurrentVmChanged += OnCurrentVmChanged;
        _appState.CurrentModalChanged += OnCurrentModalChanged;
    }

    private void OnCurrentVmChanged()
    {
        OnPropertyChanged(nameof(CurrentVm));
    }

    private void UnregisterEvents()
    {
        _appState.CurrentVmChanged -= OnCurrentVmChanged;
        _appState.CurrentModalChanged -= OnCurrentModalChanged;
    }

    private void OnCurrentModalChanged()
    {
        OnPropertyChanged(nameof(CurrentModal));
        // IsModalOpen is derived from CurrentModal, so both names must be raised together.
        OnPropertyChanged(nameof(IsModalOpen));
    }
    
    /// <summary>
    /// Unsubscribing stops AppState's events from holding and calling this instance after disposal.
    /// </summary>
    public override void Dispose()
    {
        UnregisterEvents();
        base.Dispose();
    }
}
