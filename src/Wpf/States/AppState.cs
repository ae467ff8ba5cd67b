/*
 * Holds the current page and modal view models. Each setter disposes the previous value before
 * storing the new one and raising its change event, so CloseModal both disposes and clears the
 * modal.
 */
using System;

namespace Solvelia.Installer.AppStart.Wpf.States;

public class AppState
{
    public event Action? CurrentVmChanged;
    
    public event Action? CurrentModalChanged;
    
    private VmBase? _currentModal;
    
    public VmBase? CurrentModal
    {
        get => _currentModal;
        set
        {
            _currentModal?.Dispose();
            _currentModal = value;
            CurrentModalChanged?.Invoke();
        }
    }
    
    private VmBase? _currentVm;

    public VmBase? CurrentVm
    {
        get => _currentVm;
        set
        {
            _currentVm?.Dispose();
            _currentVm = value;
            CurrentVmChanged?.Invoke();
        }
    }

    public void CloseModal()
    {
        CurrentModal = null;
    }
}
