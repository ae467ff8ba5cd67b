/*
 * Checks how CliParser maps argument arrays to a CliObject: the start each switch selects, the
 * flags it sets and the value it keeps. It also checks that malformed arguments give the Error
 * start with a message.
 */
using Solvelia.Installer.AppStart.CommandLine;
using Xunit;

namespace Solvelia.Installer.AppStart.Tests;

public class CliParserTests
{
    /// <summary>
    /// Each case gets a fresh parser on its own argument list.
    /// </summary>
    private static CliObject Parse(params string[] args) => new CliParser().Parse(args);

    [Fact]
    public void InstallerSwitches_SelectTheirStartAndKeepTheirValues()
    {
        Assert.Equal(StartupType.Wpf, Parse().Startup);
        Assert.Equal(StartupType.Help, Parse("/help").Startup);

        // /show-license alone gives a silent start with ShowLicense set, and LicenseAccepted stays
        // false without the accept switch.
        var showLicense = Parse("/show-license");
        Assert.Equal(StartupType.Silent, showLicense.Startup);
        Assert.True(showLicense.ShowLicense);
        Assert.False(showLicense.LicenseAccepted);

        var silent = Parse("/s", "/accept-license-agreement=yes", "/sys-import");
        Assert.Equal(StartupType.Silent, silent.Startup);
        Assert.True(silent.LicenseAccepted);
        Assert.True(silent.IsSystemImport);

        // The word after /enrollment or /portable lands in Value0, and the accept switch may come
        // after it.
        var enrollment = Parse("/enrollment", "token-1", "/accept-license-agreement=yes");
        Assert.Equal(StartupType.Enrollment, enrollment.Startup);
        Assert.Equal(CliType.Enrollment, enrollment.Type);
        Assert.Equal("token-1", enrollment.Value0);
        Assert.True(enrollment.LicenseAccepted);

        var portable = Parse("/portable", "/tmp/portable", "/accept-license-agreement=yes");
        Assert.Equal(StartupType.Portable, portable.Startup);
        Assert.Equal(CliType.Portable, portable.Type);
        Assert.Equal("/tmp/portable", portable.Value0);
    }

    [Fact]
    public void UpdaterSwitches_SelectTheUpdateStart()
    {
        var check = Parse("/check");
        Assert.Equal(StartupType.Update, check.Startup);
        Assert.Equal(CliType.Check, check.Type);

        // The process id is kept as the string "4711" in Value0. The theory below shows that a
        // non-numeric id is rejected.
        var update = Parse("/update", "4711");
        Assert.Equal(StartupType.Update, update.Startup);
        Assert.Equal(CliType.Update, update.Type);
        Assert.Equal("4711", update.Value0);
    }

    /// <summary>
    /// The three kinds of bad input are an unknown switch, a non-numeric update id, and /portable
    /// with no folder after it.
    /// </summary>
    [Theory]
    [InlineData("/accept-license-agreement=yes", "/unknown")]
    [InlineData("/update", "abc")]
    [InlineData("/accept-license-agreement=yes", "/portable")]
    public void BadArguments_GiveAnError(params string[] args)
    {
        var result = Parse(args);

        Assert.Equal(StartupType.Error, result.Startup);
        Assert.NotEmpty(result.ErrorMessage);
    }
}
