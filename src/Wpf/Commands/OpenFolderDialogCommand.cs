/*
 * Opens a folder picker that starts in the portable path stored in the cache, and stores the
 * chosen folder back there.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using System;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Solvelia.Installer.AppStart.Wpf.Commands;

/// <summary>
/// Lets the user pick the folder for the portable copy.
/// </summary>
internal class OpenFolderDialogCommand : CommandBase
{
	private readonly CoreCache _cache;

	public OpenFolderDialogCommand(CoreCache cache, Action<Exception> executingException)
		: base(executingException)
	{
		_cache = cache;
	}

	protected override Task ExecuteAsync(object? parameter)
	{
		OpenFolderDialog dialog = new() { InitialDirectory = _cache.PortableExtractionPath };

		// ShowDialog returns a nullable bool; only true, a confirmed choice, changes the path, so
		// cancelling keeps the old one.
		if (dialog.ShowDialog() == true)
			_cache.SetPortableExtractionPath(dialog.FolderName);

		return Task.CompletedTask;
	}
}
