/*
 * Records the license acceptance in the log file, then moves the navigator on; the work is
 * synchronous, so an already-completed task is returned.
 */
using System;
using System.Threading.Tasks;
using Solvelia.Installer.AppStart.Logging;

namespace Solvelia.Installer.AppStart.Wpf.Commands;

internal class AcceptCommand : CommandBase
{
	private readonly INavigator _navigator;

	public AcceptCommand(INavigator navigator, Action<Exception> executingException)
		: base(executingException)
	{
		_navigator = navigator;
	}

	protected override Task ExecuteAsync(object parameter)
	{
		FileLogger.LogLicenseMessage();

		_navigator.Navigate();
		return Task.CompletedTask;
	}
}
