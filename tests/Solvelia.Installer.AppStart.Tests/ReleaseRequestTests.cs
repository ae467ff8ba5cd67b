/*
 * Tests that requesting the latest release fills a CoreCache, and that the welcome and progress
 * pages react to what it holds. Each test opens a TestRelease in a using block and calls Serve,
 * which points INSTALLER_RELEASE_URL at the served folder, before any request is made. Disposing
 * the TestRelease clears that variable and deletes the folder. Tests that build pages pass the
 * same cache to the page view models and to the request, so the pages read the release only after
 * RequestAsync has filled it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Wpf;
using Solvelia.Installer.AppStart.Wpf.Commands;
using Solvelia.Installer.AppStart.Wpf.Controls;
using Solvelia.Installer.AppStart.Wpf.Controls.Items;
using Solvelia.Installer.AppStart.Wpf.Controls.Modals;
using Solvelia.Installer.AppStart.Wpf.States;
using Xunit;

namespace Solvelia.Installer.AppStart.Tests;

public class ReleaseRequestTests
{
    [Fact]
    public async Task LatestRelease_FilesEachAssetUnderItsKindAndSkipsUnknownOnes()
    {
        using TestRelease release = new();
        // There are six files: five installer kinds plus readme.pdf, which matches no kind, so the
        // expected asset count is 5.
        foreach (string name in new[] { "client-2.0.0.exe", "client-2.0.0-arm64.exe", "client-2.0.0.zip", "client-2.0.0-arm64.zip", "client-2.0.0.msi", "readme.pdf" })
            release.AddFile(name, new byte[] { 1 });
        // notes.md is written straight into the folder, and the test expects its text as the
        // release body rather than as an asset.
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
        // The digest is expected with a "sha256:" prefix, so it carries its algorithm name.
        Assert.StartsWith("sha256:", cache.GetAsset(AssetType.X64).digest);
    }

    [Fact]
    public async Task FailingServer_GivesErrorAndRequestFailed()
    {
        using TestRelease release = new();
        string baseUrl = release.Serve();
        // This overwrites the address Serve just set with a path under the server's base, and the
        // test expects a request to it to fail.
        Environment.SetEnvironmentVariable("INSTALLER_RELEASE_URL", baseUrl + "missing");

        CoreCache cache = await TestRelease.RequestAsync();

        Assert.Equal(ProgressStatus.Error, cache.Progress.Status);
        Assert.Equal(MessageCodes.RequestFailed, cache.Progress.StatusCode);
        // The cache's exit code is expected to be ERROR_REQUEST_FAILED as an int, alongside the
        // Error status.
        Assert.Equal((int)ExitCodes.ERROR_REQUEST_FAILED, cache.ExitCode);
    }

    /// <summary>
    /// The progress page with its commands, as MainWindowFactory builds it.
    /// </summary>
    private static ProgressControlVm ProgressPage(AppState appState, CoreCache cache) =>
        new(appState, cache,
            callback => new InstallCommand(cache, new InstallerService(new SpLogger(cache), cache), callback),
            callback => new InstallPortableCommand(cache, new PortableService(new SpLogger(cache), cache), callback),
            callback => new OpenFolderDialogCommand(cache, callback));

    [Fact]
    public async Task WelcomePage_ShowsTheReleaseAndItsAcceptOpensTheProgressPage()
    {
        using TestRelease release = new();
        release.Serve("v2.0.0");
        AppState appState = new();
        CoreCache cache = new();
        // The progress page is built first so that the navigator's factory returns this instance,
        // which Assert.Same checks below.
        ProgressControlVm progress = ProgressPage(appState, cache);
        WelcomeControlVm welcome = new(appState, cache, callback => new AcceptCommand(new MainNavigator(appState, () => progress), callback));

        await TestRelease.RequestAsync(cache);

        Assert.Equal("Solvelia VPN Client", welcome.ProductName);
        // The version text joins the release tag with the default architecture, for example
        // "v2.0.0 (x64)".
        Assert.Equal("v2.0.0 (x64)", welcome.Version);
        // The install button stays disabled until the licence box is checked.
        Assert.False(welcome.InstallButtonIsEnabled);
        welcome.LicenseIsChecked = true;
        Assert.True(welcome.InstallButtonIsEnabled);

        welcome.InstallCommand.Execute(null);

        Assert.Same(progress, appState.CurrentVm);
        // A successful accept only switches the page and opens no modal.
        Assert.Null(appState.CurrentModal);

        // an accept that fails shows its error in a modal
        WelcomeControlVm failing = new(appState, cache, callback => new AcceptCommand(new MainNavigator(appState, () => throw new IOException("no page")), callback));
        failing.InstallCommand.Execute(null);

        // The modal's text is the thrown exception's message.
        Assert.Equal("no page", Assert.IsType<ErrorMessageModalVm>(appState.CurrentModal).ErrorMessage);
    }

    [Fact]
    public async Task InstalledNewestVersion_ShowsTheUpToDateNotice()
    {
        using TestRelease release = new();
        release.Serve("v2.0.0");
        CoreCache cache = await TestRelease.RequestAsync();
        ProgressControlVm progress = ProgressPage(new AppState(), cache);
        // The current error content is kept so the test can show that an update leaves it
        // untouched.
        VmBase before = progress.ErrorMessage;

        cache.SetLocalVersion("1.9.0");
        // A local 1.9.0 against tag v2.0.0 is older, so the status is Update and the progress page
        // keeps its error content.
        new VersionService(cache).CheckVersion();

        Assert.Equal(VersionStatus.Update, cache.VersionStatus);
        Assert.Same(before, progress.ErrorMessage);

        cache.SetLocalVersion("2.0.0");
        // A local 2.0.0 is expected to equal tag v2.0.0 despite the "v" prefix, giving Installed.
        // The progress page then swaps in the up-to-date notice.
        new VersionService(cache).CheckVersion();

        Assert.Equal(VersionStatus.Installed, cache.VersionStatus);
        ErrorMessageControlVm notice = Assert.IsType<ErrorMessageControlVm>(progress.ErrorMessage);
        Assert.Equal(ErrorTypes.ERROR_UPTODATE, notice.ErrorTypeContent);
    }
}
