/*
 * Carries one release asset under the server's JSON names, with every string starting empty rather
 * than null; the copy constructor takes the four values over one by one.
 */
namespace Solvelia.Installer.AppStart.Contracts.DTOs.Portal;

/// <summary>
/// One downloadable file of a release; digest reads "sha256:&lt;hex&gt;".
/// </summary>
public class SpAssetDto
{
    public string name { get; set; } = string.Empty;

    public string content_type { get; set; } = string.Empty;

    public string browser_download_url { get; set; } = string.Empty;

    public string digest { get; set; } = string.Empty;

    public SpAssetDto()
    {
    }

    public SpAssetDto(SpAssetDto asset)
    {
        name = asset.name;
        content_type = asset.content_type;
        browser_download_url = asset.browser_download_url;
        digest = asset.digest;
    }
}
