/*
 * Serves as the base for view models, raising PropertyChanged for a named property and offering an
 * overridable Dispose that AppState calls when it replaces a view model.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solvelia.Installer.AppStart.Wpf;

public abstract class VmBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public virtual void Dispose()
    {
    }
}
