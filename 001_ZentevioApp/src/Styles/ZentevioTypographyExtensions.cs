/*
 * Maps a typography role to a font size and weight and applies the pair to a TextBlock.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Styles;

public static class ZentevioTypographyExtensions
{
    /// <summary>
    /// Only FontSize and FontWeight change; the rest of the TextBlock's styling is left untouched.
    /// </summary>
    public static void Apply(this TextBlock textBlock, ZentevioTypography role)
    {
        var (size, weight) = Resolve(role);
        textBlock.FontSize = size;
        textBlock.FontWeight = weight;
    }

    /// <summary>
    /// Any role not listed falls back to the Body pair (13, Normal).
    /// </summary>
    private static (double Size, Windows.UI.Text.FontWeight Weight) Resolve(ZentevioTypography role) => role switch
    {
        ZentevioTypography.WindowTitle => (22, FontWeights.Bold),
        ZentevioTypography.PageTitle => (20, FontWeights.SemiBold),
        ZentevioTypography.SectionHeading => (15, FontWeights.SemiBold),
        ZentevioTypography.Headline => (14, FontWeights.SemiBold),
        ZentevioTypography.Body => (13, FontWeights.Normal),
        ZentevioTypography.Secondary => (12, FontWeights.Normal),
        ZentevioTypography.Caption => (11, FontWeights.Normal),
        ZentevioTypography.Numeric => (13, FontWeights.Medium),
        ZentevioTypography.Stat => (20, FontWeights.SemiBold),
        _ => (13, FontWeights.Normal)
    };
}
