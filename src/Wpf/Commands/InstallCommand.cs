using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Logging;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Solvelia.Installer.AppStart.Wpf.Commands;

internal class InstallCommand : CommandBase
{
	private readonly CoreCache _cache;

	private readonly InstallerService _installerService;

	public InstallCommand(CoreCache cache, InstallerService installerService, Action<Exception> executingException)
		: base(executingException)
	{
		_cache = cache;
		_installerService = installerService;
	}

	protected override async Task ExecuteAsync(object? parameter)
	{
		// The same button also finishes the flow: after the installation, an error or when the
		// newest version is already installed, clicking it closes the application.
		if(_cache.Progress.Status == ProgressStatus.InstallationCompleted ||
			_cache.Progress.Status == ProgressStatus.ImportConfigCompleted ||
			_cache.Progress.Status == ProgressStatus.Error ||
			_cache.VersionStatus == VersionStatus.Installed)
		{
			Application.Current.Shutdown();
			return;
		}

		// Picks the setup asset that matches the machine's architecture.
		var asset = _cache.IsArm64 ? _cache.GetAsset(AssetType.Arm64) : _cache.GetAsset(AssetType.X64);

		// The temp path is set up first, because the download file path is built from it.
		_cache.InitTempPath();
		_cache.SetFilePath(Path.Combine(_cache.TempPath, asset.name));

		FileLogger.LogInfo("Local download file path = '" + _cache.FilePath + "'");

		await _installerService.ExecuteAsync();
	}
}
