using System;
using System.IO;
using System.Threading.Tasks;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Xunit;

namespace Solvelia.Installer.AppStart.Tests;

public class ReleaseRequestTests
{
    [Fact]
    public async Task LatestRelease_FilesEachAssetUnderItsKindAndSkipsUnknownOnes()
    {
        using TestRelease release = new();
        foreach (string name in new[] { "client-2.0.0.exe", "client-2.0.0-arm64.exe", "client-2.0.0.zip", "client-2.0.0-arm64.zip", "client-2.0.0.msi", "readme.pdf" })
            release.AddFile(name, new byte[] { 1 });
        File.WriteAllText(Path.Combine(release.Folder, "notes.md"), "## Changes");
        release.Serve("v2.0.0");

        CoreCache cache = await TestRelease.RequestAsync();

        Assert.Equal(ProgressStatus.RequestCompleted, cache.Progress.Status);
        Assert.Equal("v2.0.0", cache.LatestRelease.tag_name);
        Assert.Equal("Solvelia VPN Client", cache.LatestRelease.name);
        Assert.Equal("## Changes", cache.LatestRelease.body);
        Assert.Equal(5, cache.InstallerAssets.Count);
        Assert.Equal("client-2.0.0.exe", cache.GetAsset(AssetType.X64).name);
        Assert.Equal("client-2.0.0-arm64.exe", cache.GetAsset(AssetType.Arm64).name);
        Assert.Equal("client-2.0.0.zip", cache.GetAsset(AssetType.ZipX64).name);
        Assert.Equal("client-2.0.0-arm64.zip", cache.GetAsset(AssetType.ZipArm64).name);
        Assert.Equal("client-2.0.0.msi", cache.GetAsset(AssetType.Msi).name);
        Assert.StartsWith("sha256:", cache.GetAsset(AssetType.X64).digest);
    }

    [Fact]
    public async Task FailingServer_GivesErrorAndRequestFailed()
    {
        using TestRelease release = new();
        string baseUrl = release.Serve();
        Environment.SetEnvironmentVariable("INSTALLER_RELEASE_URL", baseUrl + "missing");

        CoreCache cache = await TestRelease.RequestAsync();

        Assert.Equal(ProgressStatus.Error, cache.Progress.Status);
        Assert.Equal(MessageCodes.RequestFailed, cache.Progress.StatusCode);
        Assert.Equal((int)ExitCodes.ERROR_REQUEST_FAILED, cache.ExitCode);
    }
}
