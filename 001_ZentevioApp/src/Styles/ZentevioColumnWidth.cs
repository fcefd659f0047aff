namespace Zentevio.App.Styles;

/// <summary>
/// Shared column-width constants; the tuples hold (min, ideal, max) widths.
/// </summary>
public static class ZentevioColumnWidth
{
    /// <summary>
    /// List column: 280 min, 300 ideal, 360 max.
    /// </summary>
    public static readonly (double Min, double Ideal, double Max) List = (280d, 300d, 360d);
    public static readonly (double Min, double Ideal, double Max) Inspector = (300d, 340d, 420d);
    public static readonly (double Min, double Ideal, double Max) EditorInspector = (340d, 380d, 460d);
    public static readonly (double Min, double Ideal, double Max) FilterSidebar = (200d, 220d, 280d);

    /// <summary>
    /// Single fixed widths, unlike the min/ideal/max tuples above.
    /// </summary>
    public const double RichList = 380d;
    public const double WideDetail = 420d;
}
