namespace Solvelia.Installer.AppStart.Wpf;

/// <summary>
/// Shows another view in the main window.
/// </summary>
public interface INavigator
{
    void Navigate();
}
