/*
 * Code-behind that only loads the XAML layout for the error message view.
 */
using System.Windows.Controls;
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Items;

public partial class ErrorMessageControl : UserControl
{
	public ErrorMessageControl()
	{
		InitializeComponent();
	}
}
