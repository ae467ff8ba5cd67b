/*
 * Tests the updater's version comparison, the JSON result written when an UpdateCache is disposed,
 * process id parsing, and the silent run of a downloaded setup. Capture swaps the console writers
 * for string writers and restores them afterwards. The console is shared, so these tests depend on
 * not running in parallel.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Updater;
using Solvelia.Installer.AppStart.Logger;
using Xunit;

namespace Solvelia.Installer.AppStart.Tests;

public class UpdaterTests
{
    /// <summary>
    /// A newer tag means download and Avaliable, and an equal tag means no download and UpToDate.
    /// </summary>
    [Theory]
    [InlineData("v2.1.0", true, UpgradeStatus.Avaliable)]
    [InlineData("v2.0.0", false, UpgradeStatus.UpToDate)]
    public void CompareVersion_DownloadsOnlyANewerRelease(string tag, bool download, UpgradeStatus status)
    {
        UpdateCache cache = new();
        cache.SetLocalVersion("2.0.0");
        cache.LatestRelease.tag_name = tag;

        Assert.Equal(download, new UpdateVersionService(new SpLogger(cache), cache).CompareVersion());
        Assert.Equal(status, cache.UpdateStatus);
        // In both cases the leading "v" is stripped from tag_name in place, so "v2.1.0" becomes
        // "2.1.0".
        Assert.Equal(tag.Substring(1), cache.LatestRelease.tag_name);
    }

    private static (string Output, string Error) Capture(Action action)
    {
        TextWriter output = Console.Out, error = Console.Error;
        StringWriter capturedOutput = new(), capturedError = new();
        Console.SetOut(capturedOutput);
        Console.SetError(capturedError);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
        return (capturedOutput.ToString(), capturedError.ToString());
    }

    [Fact]
    public void Dispose_WritesTheResultAsJson_AFailureToTheErrorOutput()
    {
        UpdateCache upToDate = new();
        upToDate.LatestRelease.tag_name = "2.0.0";
        upToDate.SetUpdateStatus(UpgradeStatus.UpToDate);

        // An up-to-date result is expected on standard output as JSON with an integer Status, the
        // version and an empty LastMessage.
        var (output, error) = Capture(upToDate.Dispose);

        JObject result = JObject.Parse(output);
        Assert.Equal((int)UpgradeStatus.UpToDate, (int)result["Status"]!);
        Assert.Equal("2.0.0", (string?)result["Version"]);
        Assert.Equal("", (string?)result["LastMessage"]);
        Assert.Empty(error);

        UpdateCache failed = new();
        // The exception's message becomes LastMessage, and a failed result is written only to the
        // error output.
        failed.SetProgress(ProgressStatus.Error, MessageCodes.InstallationFailed, new Exception("setup failed"));
        failed.SetUpdateStatus(UpgradeStatus.Failed);

        (output, error) = Capture(failed.Dispose);

        Assert.Empty(output);
        Assert.Equal("setup failed", (string?)JObject.Parse(error)["LastMessage"]);
    }

    [Fact]
    public void NonNumericProcessId_LeavesNoClientToClose()
    {
        UpdateCache cache = new();

        // A non-numeric id leaves ProcessId at 0.
        cache.InitializeProcessId("abc");

        Assert.Equal(0, cache.ProcessId);
    }

    [Fact]
    public async Task Update_RunsTheDownloadedSetupQuietly()
    {
        string setup = TestRelease.WriteSetup();
        UpdateCache cache = new();
        cache.SetFilePath(setup);
        // The handler is subscribed before Execute, so no status is missed. The task completes at
        // InstallationCompleted or Error, or times out after 30 seconds.
        Task<ProgressStatus> end = TestRelease.StopAt(cache, ApplicationType.SslVpn, ProgressStatus.InstallationCompleted, ProgressStatus.Error);

        new UpdateProcessService(new SpLogger(cache), cache).Execute();

        Assert.Equal(ProgressStatus.InstallationCompleted, await end);
        // The script records its arguments in setup + ".args", which shows the setup was started
        // with the licence acceptance and quiet switch.
        Assert.Equal("/accept-license-agreement=yes /s", File.ReadAllText(setup + ".args").Trim());
    }
}
