using System.Windows.Media;

namespace Solvelia.Installer.AppStart.Wpf.Extensions;

static class ColorsExtension
{
    /// <summary>
    /// Converts a color name string to the corresponding System.Windows.Media.Color value.
    /// If the string is not a valid color name, returns a default color based on the isRed parameter.
    /// </summary>
    /// <param name="hexString">Hex code or well-known color name (red, green)</param>
    /// <param name="isRed">
    /// When <paramref name="hexString"/> is not a valid color, this parameter determines the default value if the isRed value gets true return
    /// red color otherwise green color.
    /// </param>
    /// <returns>The converted color or a default color based on isRed.</returns>
    public static Color ConvertToColor(string hexString, bool isRed)
    {
        try
        {
            // Accepts anything ColorConverter parses, such as "#FF0000" or "Red". Unknown names,
            // bad hex codes and null all fall back.
            return (Color)ColorConverter.ConvertFromString(hexString);
        }
        catch
        {
            // The fallback is LightGreen, not Green.
            return isRed ? Colors.Red : Colors.LightGreen;
        }
    }
}
