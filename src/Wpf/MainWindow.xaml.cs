using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Solvelia.Installer.AppStart.Wpf;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        // DataContext is assigned by the caller after construction, so bindings resolve only from
        // then on.
        InitializeComponent();
    }
}
