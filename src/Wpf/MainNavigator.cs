/*
 * Navigates by calling the supplied delegate and assigning its view model to AppState.CurrentVm,
 * which disposes the previous page and raises CurrentVmChanged.
 */
using System;
using Solvelia.Installer.AppStart.Wpf.States;

namespace Solvelia.Installer.AppStart.Wpf;

class MainNavigator : INavigator
{
    private readonly AppState _appState;
    private readonly Func<VmBase> _createVm;

    public MainNavigator(AppState appState, Func<VmBase> createVm)
    {
        _appState = appState;
        _createVm = createVm;
    }
    
    public void Navigate()
    {
        _appState.CurrentVm = _createVm();
    }
}
