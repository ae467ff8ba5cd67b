/*
 * Closes whichever modal the shared application state is showing; the work is synchronous, so an
 * already-completed task is returned.
 */
using System;
using System.Threading.Tasks;
using Solvelia.Installer.AppStart.Wpf.States;

namespace Solvelia.Installer.AppStart.Wpf.Commands;

internal class CloseModalCommand : CommandBase
{
	private readonly AppState _appState;

	public CloseModalCommand(AppState appState, Action<Exception> executingException)
		: base(executingException)
	{
		_appState = appState;
	}

	protected override Task ExecuteAsync(object parameter)
	{
		_appState.CloseModal();
		return Task.CompletedTask;
	}
}
