/*
 * Lets the user edit the portable path in place: clicking the path text shows the text box,
 * focuses it and selects its contents, and losing keyboard focus hides it again.
 */
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Items;

public partial class ApplicationTypeControl : UserControl 
{

	public ApplicationTypeControl()
	{
		InitializeComponent();
	}

	private void PathBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) 
	{ 
		PathBox.Visibility = Visibility.Visible; PathBox.Focus(); PathBox.SelectAll(); 
	}

	private void PathBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) 
	{ 
		PathBox.Visibility = Visibility.Collapsed; 
	}
}
