using System;
using System.Globalization;
using System.Windows;

namespace Solvelia.Installer.AppStart.Utils;

/// <summary>
/// Loads the window's strings: German for a German UI culture, English otherwise.
/// </summary>
public static class LanguageLoader
{
    public static void SetCurrentLanguage()
    {
        string language = CultureInfo.CurrentUICulture.Name.StartsWith("de") ? "de" : "en";
        ResourceDictionary strings = new() { Source = new Uri($"Resources/Languages/Strings.{language}.xaml", UriKind.Relative) };
        Application.Current.Resources.MergedDictionaries.Add(strings);
    }
}
