/*
 * Turns command-line arguments into a CliObject by looking each switch up in a table of handlers.
 * Each handler sets fields and returns how many following arguments it consumed. Switches apply
 * left to right, so a later one overwrites the startup mode set by an earlier one. Any exception
 * is caught and recorded as the Error startup type.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Solvelia.Installer.AppStart.CommandLine;

internal class CliParser
{
    /// <summary>
    /// Keys are matched exactly with the default case-sensitive comparer.
    /// "/accept-license-agreement=yes" is therefore a single whole switch, and "/S" is unknown. Add
    /// throws if a key repeats.
    /// </summary>
    private readonly Dictionary<string, Func<CliObject, string[], int>> _argumentHandlers = new();

    public CliParser()
    {
        _argumentHandlers.Add("/update", (options, args) =>
            HandleSingleValue(options, args, Update));

        _argumentHandlers.Add("/check", (options, _) => Check(options));

        // The installer's switches; /enrollment and /portable take one following value.
        _argumentHandlers.Add("/help", (options, _) => Help(options));
        _argumentHandlers.Add("/accept-license-agreement=yes", (options, _) => AcceptLicense(options));
        _argumentHandlers.Add("/show-license", (options, _) => ShowLicense(options));
        _argumentHandlers.Add("/sys-import", (options, _) => SysImport(options));
        _argumentHandlers.Add("/s", (options, _) => Silent(options));
        _argumentHandlers.Add("/enrollment", (options, args) =>
            HandleSingleValue(options, args, EnrollmentToken));
        _argumentHandlers.Add("/portable", (options, args) =>
            HandleSingleValue(options, args, PortablePath));
    }

    /// <summary>
    /// Passes the argument right after the switch as its value, whatever it is. For example,
    /// "/portable /s" stores "/s" as the path.
    /// </summary>
    private static int HandleSingleValue(CliObject cliOptions, string[] args, Func<CliObject, string, int> handler)
    {
        if (args.Length < 1)
        {
            throw new ArgumentException("Argument value is missing.");
        }

        return handler(cliOptions, args[0]);
    }
    
    private static int Help(CliObject cliOptions)
    {
        cliOptions.Startup = StartupType.Help;
        cliOptions.Type = CliType.Help;
        return 0;
    }

    private static int AcceptLicense(CliObject cliOptions)
    {
        cliOptions.LicenseAccepted = true;
        return 0;
    }
    
    private static int ShowLicense(CliObject cliOptions)
    {
        cliOptions.Startup = StartupType.Silent;
        cliOptions.ShowLicense = true;
        return 0;
    }
    
    private static int SysImport(CliObject cliOptions)
    {
        cliOptions.Startup = StartupType.Silent;
        cliOptions.IsSystemImport = true;
        return 0;
    }
    
    private static int Silent(CliObject cliOptions)
    {
        cliOptions.Startup = StartupType.Silent;
        cliOptions.Type = CliType.None;
        return 0;
    }

    private static int EnrollmentToken(CliObject cliOptions, string value)
    {
        cliOptions.Startup = StartupType.Enrollment;
        cliOptions.Type = CliType.Enrollment;
        cliOptions.Value0 = value;
        // Returning 1 makes Parse skip the consumed token.
        return 1;
    }

    private static int PortablePath(CliObject cliOptions, string value)
    {
        cliOptions.Startup = StartupType.Portable;
        cliOptions.Type = CliType.Portable;
        cliOptions.Value0 = value;
        return 1;
    }

    private static int Update(CliObject cliOptions, string value)
    {
        // The value must parse as an int but is stored as the original string. For example, "12a"
        // throws here, and Parse turns that into Error with this message.
        if (!int.TryParse(value, out _))
        {
            throw new ArgumentException($"Value is not numeric, value = '{value}'");
        }
        
        cliOptions.Startup = StartupType.Update;
        cliOptions.Type = CliType.Update;
        cliOptions.Value0 = value;

        return 1;
    }
    
    private static int Check(CliObject cliOptions)
    {
        cliOptions.Startup = StartupType.Update;
        cliOptions.Type = CliType.Check;

        return 0;
    }

    public CliObject Parse(string[] args)
    {
        // With no arguments the object keeps its defaults; Startup is the enum's default value and
        // LicenseAccepted is false.
        if (args.Length == 0)
        {
            return new CliObject();
        }

        var options = new CliObject();
        try
        {

            for (var i = 0; i < args.Length; i++)
            {
                if (_argumentHandlers.TryGetValue(args[i], out var handler))
                {
                    // Handlers see only the arguments after the switch, so their value is at index
                    // 0.
                    var remainingArgs = args.Skip(i + 1).ToArray();
                    var argsUsed = handler(options, remainingArgs);
                    // Skips the consumed values. For ["/enrollment","abc","/s"], i becomes 1 and
                    // then 2 after the loop step, so "/s" is handled next and Startup ends as
                    // Silent.
                    i += argsUsed;
                }
                else
                {
                    throw new ArgumentException($"Unknown argument: '{args[i]}'");
                }
            }
        }
        catch (Exception ex)
        {
            // The error text is whatever message the exception carried; any fields set before the
            // failure are kept.
            options.Startup = StartupType.Error;
            options.ErrorMessage = ex.Message;
        }

        return options;
    }
}
