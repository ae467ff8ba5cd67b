/*
 * Base for asynchronous WPF commands: Execute marks the command busy, awaits the derived
 * ExecuteAsync, hands any exception to the constructor's callback and then clears the busy flag.
 * Each change to Executing raises CanExecuteChanged, so bound controls turn off while the work
 * runs and back on afterwards.
 */
using System; 
using System.Threading.Tasks; 
using System.Windows.Input;

namespace Solvelia.Installer.AppStart.Wpf.Commands;

public abstract class CommandBase : ICommand 
{

	private readonly Action<Exception> _executingException;

	private bool _executing;

	public bool Executing 
	{ 
		get { return _executing; } 
		set { _executing = value; CanExecuteChanged?.Invoke(this, EventArgs.Empty); } 
	}

	public event EventHandler? CanExecuteChanged;

	public CommandBase(Action<Exception> executingException)
	{
		_executingException = executingException;
	}

	protected void OnCanExecuteChanged()
	{
		CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	protected abstract Task ExecuteAsync(object? parameter);

	public virtual bool CanExecute(object? parameter)
	{
		return !Executing;
	}

	public async void Execute(object? parameter)
	{
		Executing = true;
		try
		{ 
			await ExecuteAsync(parameter); 
		}
		catch (Exception ex) 
		{ 
			_executingException?.Invoke(ex); 
		}
		Executing = false;
	}
}
