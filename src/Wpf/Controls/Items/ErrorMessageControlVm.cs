/*
 * Holds an error type and a message text looked up from a message code and its arguments, and
 * turns the type into a localized title.
 */
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Items;

internal class ErrorMessageControlVm : VmBase 
{

	private readonly ErrorTypes _errorType;

	public string ErrorTitle 
	{ 
		get 
		{ 
			// Any type other than success, warning or up-to-date, failure included, gets the
			// failure title.
			return _errorType switch 
			{
				ErrorTypes.ERROR_SUCCESS => ResourceExtension.GetString("ERROR_SUCCESS"), 
				ErrorTypes.ERROR_WARNING => ResourceExtension.GetString("ERROR_WARNING"), 
				ErrorTypes.ERROR_UPTODATE => ResourceExtension.GetString("ERROR_UPTODATE"), 
				_ => ResourceExtension.GetString("ERROR_FAILURE"),
			}; 
		} 
	}

	public ErrorTypes ErrorTypeContent => _errorType;

	public string ErrorMessage => _message;

	private readonly string _message = string.Empty;

	public ErrorMessageControlVm(ErrorTypes errorType, MessageCodes code, params string[] args)
	{
		_errorType = errorType;
		_message = ResourceExtension.GetMessage(code, args);
	}
}
