/*
 * Code-behind that only loads the XAML layout for the error modal.
 */
using System.Windows.Controls;
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Modals;

public partial class ErrorMessageModal : UserControl
{
	public ErrorMessageModal()
	{
		InitializeComponent();
	}
}
