/*
 * Modal view model holding an error type, a ready-made message and a close command that the given
 * factory builds during construction.
 */
using System;
using System.Windows.Input; 
using Solvelia.Installer.AppStart.Core.Enums; 
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Modals;

internal class ErrorMessageModalVm : VmBase 
{

	public string ErrorTitle => GetErrorTitle();

	public ErrorTypes ErrorTypeContent { get; }

	public string ErrorMessage { get; }

	public ICommand CloseCommand { get; }

	public ErrorMessageModalVm(Func<ICommand> closeCommand, ErrorTypes errorType, string message)
	{
		CloseCommand = closeCommand();
		ErrorTypeContent = errorType;
		ErrorMessage = message;
	}

	private string GetErrorTitle()
	{
		// Unlike ErrorMessageControlVm, this method falls back to the success title: any type
		// other than warning, failure or up-to-date, success included, maps to it.
		return ErrorTypeContent switch
		{
			ErrorTypes.ERROR_WARNING => ResourceExtension.GetString("ERROR_WARNING"), 
			ErrorTypes.ERROR_FAILURE => ResourceExtension.GetString("ERROR_FAILURE"), 
			ErrorTypes.ERROR_UPTODATE => ResourceExtension.GetString("ERROR_UPTODATE"), 
			_ => ResourceExtension.GetString("ERROR_SUCCESS"), 
		};
	}
}
