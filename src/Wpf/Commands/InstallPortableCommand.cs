/*
 * Starts the portable download and extraction, or closes the application once that work has
 * finished or failed.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Logging;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Solvelia.Installer.AppStart.Wpf.Commands;

internal class InstallPortableCommand : CommandBase
{
	private readonly CoreCache _cache;

	private readonly PortableService _portableService;

	public InstallPortableCommand(CoreCache cache, PortableService portableService, Action<Exception> executingException)
		: base(executingException)
	{
		_cache = cache;
		_portableService = portableService;
	}

	protected override async Task ExecuteAsync(object? parameter)
	{
		// Once portable verification or config import has completed, or an error has been
		// recorded, the same command shuts the application down instead of starting again.
		if(_cache.Progress.Status == ProgressStatus.PortableVerifyCompleted || 
			_cache.Progress.Status == ProgressStatus.ImportConfigCompleted ||
			_cache.Progress.Status == ProgressStatus.Error)
		{
			Application.Current.Shutdown();
			return;
		}

		// Picks the ARM64 or x64 zip to match the machine.
		var	asset = _cache.IsArm64 ? _cache.GetAsset(AssetType.ZipArm64) : _cache.GetAsset(AssetType.ZipX64);

		// The temp path must be set first, because the download file path is built from it and the
		// asset name.
		_cache.InitTempPath();
		_cache.SetFilePath(Path.Combine(_cache.TempPath, asset.name));
		_cache.InitializePortablePath();

		FileLogger.LogInfo("Local download file path = '" + _cache.FilePath + "'");
		FileLogger.LogInfo("Local extraction path = '" + _cache.PortableExtractionPath + "'");

		await _portableService.ExecuteAsync();
	}
}
