/*
 * Shows the body text of the latest release in the cache, or the Unknown message when the body is
 * null; an empty body stays empty.
 */
using Solvelia.Installer.AppStart.Core.Caches; 
using Solvelia.Installer.AppStart.Core.Enums; 
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Items;

internal class FeatureSetControlVm : VmBase 
{

	private readonly CoreCache _coreCache;

	public string RequestBodyString => _coreCache.LatestRelease.body ?? ResourceExtension.GetMessage(MessageCodes.Unknown);

	public FeatureSetControlVm(CoreCache coreCache)
	{
		_coreCache = coreCache;
	}
}
