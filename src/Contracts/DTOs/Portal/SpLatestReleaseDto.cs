using System.Collections.Generic;

namespace Solvelia.Installer.AppStart.Contracts.DTOs.Portal;

/// <summary>
/// The latest release as the release server describes it.
/// </summary>
public class SpLatestReleaseDto
{
    public string tag_name { get; set; } = string.Empty;

    public string name { get; set; } = string.Empty;

    /// <summary>
    /// Release notes; null when the server sends none.
    /// </summary>
    public string? body { get; set; }

    public List<SpAssetDto> assets { get; set; } = new();
}
