using Zentevio.Core.Models;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Zentevio.App.Styles;

/// <summary>
/// Parses a stored <c>#RRGGBB</c> string to a <see cref="Color"/>.
/// <see cref="TryParse"/> returning <see langword="null"/> means the value was malformed.
/// </summary>
public static class ColorHex
{
    public static Color? TryParse(string hex)
    {
        // Every '#' is stripped, not just a leading one, so "##1A2B3C" still parses.
        var trimmed = hex.Trim().Replace("#", string.Empty);
        // Exactly six hex digits; three-digit shorthand and eight-digit ARGB both return null.
        if (trimmed.Length != 6 || !uint.TryParse(trimmed, System.Globalization.NumberStyles.HexNumber, null, out var value))
            return null;

        // Always fully opaque; "#1A2B3C" gives R=0x1A, G=0x2B, B=0x3C.
        return Color.FromArgb(
            255,
            (byte)((value >> 16) & 0xFF),
            (byte)((value >> 8) & 0xFF),
            (byte)(value & 0xFF));
    }

    /// <summary>
    /// Serialises a <see cref="Color"/> back to its stored <c>#RRGGBB</c> form —
    /// the inverse of <see cref="TryParse"/>.
    /// </summary>
    public static string ToHexString(this Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>
    /// Returns black or white, whichever reads legibly as a foreground on this color,
    /// using weighted relative luminance.
    /// </summary>
    public static Color ReadableForeground(this Color color)
    {
        // Rec. 709 weights on unscaled sRGB channels; pure yellow (255,255,0) gives 0.9278, so
        // black text.
        double luminance = (0.2126 * (color.R / 255.0)) + (0.7152 * (color.G / 255.0)) + (0.0722 * (color.B / 255.0));
        // The 0.6 cutoff leaves mid-tones such as pure red (0.2126) with white text.
        return luminance > 0.6 ? Colors.Black : Colors.White;
    }
}

/// <summary>
/// Resolves group and team colours, falling back when the stored value does not parse.
/// </summary>
public static class AccentColorExtensions
{
    /// <summary>
    /// Resolves this group's configured brand color — a valid <c>#RRGGBB</c> as-is,
    /// anything else falls back to the Windows system accent color.
    /// </summary>
    public static Color AccentColor(this Group group)
    {
        var parsed = ColorHex.TryParse(group.AccentColorHex);
        return parsed ?? SystemAccentColor();
    }

    /// <summary>
    /// Builds a new brush on every call, so callers share no brush instance.
    /// </summary>
    public static SolidColorBrush AccentBrush(this Group group) => new(group.AccentColor());

    /// <summary>
    /// Resolves this team's configured color, or <paramref name="fallback"/> when it is
    /// missing or malformed.
    /// </summary>
    public static Color Color(this Team team, Color fallback)
    {
        // A null hex skips parsing and yields the caller's fallback directly.
        if (team.ColorHex is not { } hex)
            return fallback;

        return ColorHex.TryParse(hex) ?? fallback;
    }

    private static Color SystemAccentColor()
    {
        // Reads the theme's accent resource; SlateBlue is used if it is absent or not a Color.
        return Application.Current.Resources.TryGetValue("SystemAccentColor", out var value)
            && value is Color color
                ? color
                : Colors.SlateBlue;
    }
}
