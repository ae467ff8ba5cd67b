/*
 * Tests the portable path. A served zip is downloaded, verified and unpacked into a folder named
 * after the archive inside the chosen target, the client exe is found, and the configs beside the
 * program are copied there. Other tests drive ExtractionService, PortableConfigService and
 * EnrollmentService directly on broken input. The last test checks the portable start's folder
 * check through a subclass that reaches the protected CheckCliValues.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Solvelia.Installer.AppStart.CommandLine;
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Initializers;
using Solvelia.Installer.AppStart.Logger;
using Xunit;

namespace Solvelia.Installer.AppStart.Tests;

public class PortableTests
{
    /// <summary>
    /// Builds in memory a zip holding bin/Solvelia VPN Client.exe with the text "client", so the
    /// unpacked exe can be told apart from an older copy.
    /// </summary>
    private static byte[] PortableZip()
    {
        using MemoryStream memory = new();
        // The archive is disposed in this inner block before ToArray, because ZipArchive writes
        // the end of the zip only on dispose; without that, the bytes would not be a readable zip.
        using (ZipArchive zip = new(memory, ZipArchiveMode.Create))
        {
            using StreamWriter exe = new(zip.CreateEntry("bin/Solvelia VPN Client.exe").Open());
            exe.Write("client");
        }
        return memory.ToArray();
    }

    [Fact]
    public async Task Portable_UnpacksTheZipIntoItsOwnFolderFindsTheExeAndCopiesTheConfigs()
    {
        using BesideProgram beside = new();
        using TestRelease release = new();
        release.AddFile("client-2.0.0.zip", PortableZip());
        release.Serve();
        string target = Directory.CreateTempSubdirectory("portable").FullName;
        CoreCache cache = new();
        // Initialize runs while the config folder beside the program exists, and ImportConfig is
        // later expected to be true.
        cache.Initialize();
        cache.SetApplicationType(ApplicationType.SslVpnPortable);
        await TestRelease.RequestAsync(cache);
        // prepared as InstallPortableCommand prepares it
        cache.SetPortableExtractionPath(target);
        cache.InitTempPath();
        cache.SetFilePath(Path.Combine(cache.TempPath, cache.GetAsset(AssetType.ZipX64).name));
        cache.InitializePortablePath();
        Task<ProgressStatus> end = TestRelease.StopAt(cache, ApplicationType.SslVpn, ProgressStatus.PortableVerifyCompleted, ProgressStatus.Error);
        PortableService service = new(new SpLogger(cache), cache);
        // an earlier run left its copy in the same folder
        string folder = Path.Combine(target, "client-2.0.0");
        Directory.CreateDirectory(Path.Combine(folder, "bin"));
        // The stale exe holds different text, so the content check afterwards shows that
        // extraction overwrote it.
        File.WriteAllText(Path.Combine(folder, "bin", "Solvelia VPN Client.exe"), "older client");

        await service.ExecuteAsync();

        Assert.Equal(ProgressStatus.PortableVerifyCompleted, await end);
        // After extraction the cache's extraction path points at the per-version folder, no longer
        // at the chosen target.
        Assert.Equal(folder, cache.PortableExtractionPath);
        Assert.Equal(Path.Combine(folder, "bin", "Solvelia VPN Client.exe"), cache.PortableExePath);
        Assert.Equal("client", File.ReadAllText(cache.PortableExePath));

        // the step that CompleteInstallation takes for a portable copy when configs are beside the program
        Assert.True(cache.ImportConfig);
        new PortableConfigService(new SpLogger(cache), cache).CopyConfigFiles();

        Assert.Equal(MessageCodes.ImportCompleted, cache.Progress.StatusCode);
        // The configs land in data\config under the per-version folder.
        Assert.True(File.Exists(Path.Combine(folder, "data\\config", "office.conf")));
    }

    [Fact]
    public void BrokenArchive_GivesExtractionFailed()
    {
        string root = Directory.CreateTempSubdirectory("portable").FullName;
        string archive = Path.Combine(root, "client-2.0.0.zip");
        // A text file under a .zip name cannot be unpacked, and that must end in Error with exit
        // code 13006.
        File.WriteAllText(archive, "not a zip");
        CoreCache cache = new();
        cache.SetPortableExtractionPath(root);
        cache.SetFilePath(archive);

        new ExtractionService(new SpLogger(cache), cache).ExtractFiles();

        Assert.Equal(ProgressStatus.Error, cache.Progress.Status);
        Assert.Equal((int)ExitCodes.ERROR_EXTRACTION_FAILED, cache.ExitCode);
    }

    [Fact]
    public void FailedImportOrEnrollment_StillExitsWithSuccess()
    {
        using BesideProgram beside = new("file-token");
        CoreCache cache = new();
        cache.Initialize();
        Assert.True(cache.ImportConfig);
        Assert.True(cache.ApplyEnrollment);
        SpLogger logger = new(cache);

        // a file stands where the configs' folder would go
        cache.SetPortableExtractionPath(Path.GetTempFileName());
        new PortableConfigService(logger, cache).CopyConfigFiles();

        // A failed import still completes its step: the status is ImportConfigCompleted, the
        // message is ImportFailed and the exit code stays 0.
        Assert.Equal(ProgressStatus.ImportConfigCompleted, cache.Progress.Status);
        Assert.Equal(MessageCodes.ImportFailed, cache.Progress.StatusCode);
        Assert.Equal((int)ExitCodes.SUCCESS, cache.ExitCode);

        // no client is installed here to enroll
        new EnrollmentService(logger, cache).Apply();

        // A failed enrollment likewise changes only the message code, not the exit code.
        Assert.Equal(MessageCodes.EnrollmentFailed, cache.Progress.StatusCode);
        Assert.Equal((int)ExitCodes.SUCCESS, cache.ExitCode);
    }

    private sealed class PortableInitializer(CoreCache cache) : SilentPortableInitializer(cache)
    {
        /// <summary>
        /// Builds a full /portable command line around the folder, so the real parser fills Value0.
        /// </summary>
        public bool Check(string folder) => CheckCliValues(new CliParser().Parse(new[] { "/portable", folder, "/accept-license-agreement=yes" }));
    }

    [Fact]
    public void PortableStart_TakesOnlyAnExistingRootedFolder()
    {
        string folder = Directory.CreateTempSubdirectory("portable").FullName;
        CoreCache cache = new();
        using PortableInitializer initializer = new(cache);

        // A relative path and a rooted but missing folder are both refused, and neither one is
        // stored in the cache.
        Assert.False(initializer.Check("."));
        Assert.False(initializer.Check(Path.Combine(folder, "missing")));
        Assert.NotEqual(folder, cache.PortableExtractionPath);
        Assert.True(initializer.Check(folder));
        Assert.Equal(folder, cache.PortableExtractionPath);
    }
}
