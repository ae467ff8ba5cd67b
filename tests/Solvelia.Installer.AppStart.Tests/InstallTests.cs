/*
 * Runs the install path against a served test release. InstallAsync prepares the cache as
 * InstallCommand does and then runs InstallerService, while RunSetupAsync runs only ProcessService
 * on a written setup. SetupArguments reads the arguments that the setup left in a file named after
 * it with .args added. From these the tests check the switches passed, the final progress status
 * and the exit code. The last test reaches SilentInitializer's protected CheckCliValues through a
 * subclass.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Initializers;
using Solvelia.Installer.AppStart.Logger;
using Xunit;

namespace Solvelia.Installer.AppStart.Tests;

public class InstallTests
{
    /// <summary>
    /// Runs InstallerService on the served setup, prepared as InstallCommand prepares it, until the
    /// setup has run or an error stops it.
    /// </summary>
    private static async Task<(CoreCache Cache, ProgressStatus End)> InstallAsync(TestRelease release, Action<string> onDownloaded)
    {
        release.Serve();
        // RequestAsync gives a cache filled with the served release, so GetAsset can find the x64
        // setup.
        CoreCache cache = await TestRelease.RequestAsync();
        cache.InitTempPath();
        cache.SetFilePath(Path.Combine(cache.TempPath, cache.GetAsset(AssetType.X64).name));
        // The handler runs on every progress change but acts only at DownloadCompleted. That lets
        // a test change the downloaded file before it is checked: MakeExecutable lets it run, and
        // appended text breaks its checksum.
        cache.ProgressChanged += () =>
        {
            if (cache.Progress.Status == ProgressStatus.DownloadCompleted)
                onDownloaded(cache.FilePath);
        };
        // The wait for an end status is set up before the run starts, and the test awaits it only
        // after ExecuteAsync returns.
        Task<ProgressStatus> end = TestRelease.StopAt(cache, ApplicationType.SslVpnPortable, ProgressStatus.InstallationCompleted, ProgressStatus.Error);
        InstallerService service = new(new SpLogger(cache), cache);

        await service.ExecuteAsync();

        return (cache, await end);
    }

    private static async Task<CoreCache> RunSetupAsync(CoreCache cache, int exitCode)
    {
        // WriteSetup gives a setup that exits with the given code, so 0 and 3 cover the success
        // and failure ends of ProcessService.
        cache.SetFilePath(TestRelease.WriteSetup(exitCode));
        Task<ProgressStatus> end = TestRelease.StopAt(cache, ApplicationType.SslVpnPortable, ProgressStatus.InstallationCompleted, ProgressStatus.Error);

        new ProcessService(new SpLogger(cache), cache).Execute();

        await end;
        return cache;
    }

    /// <summary>
    /// Trim removes surrounding whitespace, so the comparison sees only the switches.
    /// </summary>
    private static string SetupArguments(CoreCache cache) => File.ReadAllText(cache.FilePath + ".args").Trim();

    [Fact]
    public async Task Install_DownloadsTheWholeSetupChecksItAndRunsItQuietly()
    {
        using TestRelease release = new();
        byte[] setup = TestRelease.SetupScript();
        release.AddFile("client-2.0.0.exe", setup);

        var (cache, end) = await InstallAsync(release, TestRelease.MakeExecutable);

        Assert.Equal(ProgressStatus.InstallationCompleted, end);
        // The bytes on disk must equal the served bytes, which proves the download was complete.
        Assert.Equal(setup, File.ReadAllBytes(cache.FilePath));
        // With no system import and no token, the setup gets only the license switch and the
        // silent switch.
        Assert.Equal("/accept-license-agreement=yes /s", SetupArguments(cache));
        Assert.Equal((int)ExitCodes.SUCCESS, cache.ExitCode);
    }

    [Fact]
    public async Task TamperedDownload_FailsTheChecksum()
    {
        using TestRelease release = new();
        release.AddFile("client-2.0.0.exe", TestRelease.SetupScript());

        var (cache, end) = await InstallAsync(release, path => File.AppendAllText(path, "tampered"));

        Assert.Equal(ProgressStatus.Error, end);
        // The tampered file fails at verification, which reports VerifyFailed and exit code 13004.
        Assert.Equal(MessageCodes.VerifyFailed, cache.Progress.StatusCode);
        Assert.Equal((int)ExitCodes.ERROR_VERIFY_FAILED, cache.ExitCode);
    }

    [Fact]
    public async Task Setup_GetsSystemImportAndTheInlineEnrollmentToken()
    {
        CoreCache cache = new();
        cache.SetSystemImport(true);
        cache.SetEnrollmentToken("inline-token");

        await RunSetupAsync(cache, 0);

        Assert.Equal(ProgressStatus.InstallationCompleted, cache.Progress.Status);
        // System import and then the enrollment token follow the base switches, in that order.
        Assert.Equal("/accept-license-agreement=yes /s /sys-import /enrollment inline-token", SetupArguments(cache));
    }

    [Fact]
    public async Task Setup_GetsTheTokenOfTheFileBesideTheProgram()
    {
        using BesideProgram beside = new(" file-token\n");
        CoreCache cache = new();
        cache.Initialize();

        await RunSetupAsync(cache, 0);

        Assert.Equal("/accept-license-agreement=yes /s /enrollment file-token", SetupArguments(cache));
    }

    [Fact]
    public async Task FailingSetup_GivesSetupFailed()
    {
        // Exit code 3 from the setup ends in Error with ERROR_SETUP_FAILED, 13005.
        CoreCache cache = await RunSetupAsync(new CoreCache(), 3);

        Assert.Equal(ProgressStatus.Error, cache.Progress.Status);
        Assert.Equal((int)ExitCodes.ERROR_SETUP_FAILED, cache.ExitCode);
    }

    /// <summary>
    /// Exposes the protected CheckCliValues and feeds it the result of parsing real arguments.
    /// </summary>
    private sealed class EnrollmentInitializer(CoreCache cache) : SilentInitializer(cache)
    {
        public bool Check(params string[] args) => CheckCliValues(new CliParser().Parse(args));
    }

    [Fact]
    public void EnrollmentStart_HandsTheTokenToTheCacheAndRefusesABlankOne()
    {
        CoreCache cache = new();
        using EnrollmentInitializer initializer = new(cache);

        // A blank token is refused before anything reaches the cache, so ApplyEnrollment stays
        // false.
        Assert.False(initializer.Check("/enrollment", " ", "/accept-license-agreement=yes"));
        Assert.False(cache.ApplyEnrollment);
        Assert.True(initializer.Check("/enrollment", "token-1", "/accept-license-agreement=yes"));
        Assert.Equal("token-1", cache.EnrollmentToken);
        Assert.True(cache.ApplyEnrollment);
    }
}
