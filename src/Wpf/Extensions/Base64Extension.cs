/*
 * Reports whether a string decodes as Base64 by attempting the conversion and turning any
 * exception, including one for null input, into false.
 */
using System;

namespace Solvelia.Installer.AppStart.Wpf.Extensions;

static class Base64Extension
{
    public static bool IsBase64String(this string input)
    {
        try
        {
            Convert.FromBase64String(input);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
