using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Requests;
using Stubs;
using Xunit;

// The tests share the release address variable, the files beside the program and the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solvelia.Installer.AppStart.Tests;

/// <summary>
/// A release folder served by the release server stand-in, with the program pointed at it.
/// </summary>
internal sealed class TestRelease : IDisposable
{
    private ReleaseServer? _server;

    public string Folder { get; } = Directory.CreateTempSubdirectory("release").FullName;

    public string AddFile(string name, byte[] content)
    {
        string path = Path.Combine(Folder, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    public string Serve(string tag = "v2.0.0")
    {
        _server = new ReleaseServer(Folder, tag, "Solvelia VPN Client");
        Environment.SetEnvironmentVariable("INSTALLER_RELEASE_URL", _server.LatestUrl);
        return _server.BaseUrl;
    }

    public static async Task<CoreCache> RequestAsync(CoreCache? cache = null)
    {
        cache ??= new CoreCache();
        await new SpRequest(cache).GetLatestReleaseAsync();
        return cache;
    }

    /// <summary>
    /// A shell script standing in for the setup: it writes its arguments beside itself and exits
    /// with the given code. A comment line makes it larger than the downloader's 4096-byte buffer.
    /// </summary>
    public static byte[] SetupScript(int exitCode = 0) =>
        System.Text.Encoding.ASCII.GetBytes($"#!/bin/sh\necho \"$@\" > \"$0.args\"\nexit {exitCode}\n#{new string('x', 6000)}\n");

    /// <summary>
    /// The setup script as it lies ready for a run, in a folder of its own.
    /// </summary>
    public static string WriteSetup(int exitCode = 0)
    {
        string setup = Path.Combine(Directory.CreateTempSubdirectory("setup").FullName, "client-2.0.0.exe");
        File.WriteAllBytes(setup, SetupScript(exitCode));
        MakeExecutable(setup);
        return setup;
    }

    public static void MakeExecutable(string path) =>
        File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);

    /// <summary>
    /// Completes at the first of the statuses. The handler is added before any service, so it runs
    /// first and switches the application type: the service's own handler then leaves the event
    /// alone instead of going on to Finalize, which needs the WPF runtime.
    /// </summary>
    public static Task<ProgressStatus> StopAt(CacheBase cache, ApplicationType switchTo, params ProgressStatus[] statuses)
    {
        TaskCompletionSource<ProgressStatus> reached = new(TaskCreationOptions.RunContinuationsAsynchronously);
        cache.ProgressChanged += () =>
        {
            if (!statuses.Contains(cache.Progress.Status))
                return;
            cache.SetApplicationType(switchTo);
            reached.TrySetResult(cache.Progress.Status);
        };
        return reached.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("INSTALLER_RELEASE_URL", null);
        _server?.Dispose();
        Directory.Delete(Folder, true);
    }
}
