/*
 * Shared design constants: text styles and the sizes, radii, row heights and spacing that layout
 * code can use instead of literal numbers.
 */
namespace Zentevio.App.Styles;

public enum ZentevioTypography
{
    WindowTitle,
    PageTitle,
    SectionHeading,
    Headline,
    Body,
    Secondary,
    Caption,
    Numeric,
    Stat
}

public static class ZentevioControlHeight
{
    public const double Small = 28;
    public const double Control = 34;
    /// <summary>
    /// 34 rises to 40 here, and the small size is 28.
    /// </summary>
    public const double Large = 40;
}

public static class ZentevioControlWidth
{
    public const double SegmentedFilterTwoOption = 220;
    public const double FormSheet = 380;
}

public static class ZentevioIconSize
{
    public const double Small = 14;
    public const double Standard = 16;
    public const double Large = 20;
}

public static class ZentevioRadius
{
    public const double Small = 8;
    public const double Medium = 10;
    public const double Large = 14;
    public const double Panel = 12;
    /// <summary>
    /// At 999 the radius is far above half of any height listed here, which is at most 64/2 = 32,
    /// so corners round into a full capsule.
    /// </summary>
    public const double Pill = 999;
}

public static class ZentevioRowHeight
{
    public const double Compact = 36;
    public const double Comfortable = 52;
    public const double Spacious = 64;
}

public static class ZentevioSpacing
{
    public const double Xs = 4;
    public const double Sm = 8;
    public const double Md = 12;
    /// <summary>
    /// The spacing scale grows in steps of 4 up to Lg, then 8 for Xl and Xxl.
    /// </summary>
    public const double Lg = 16;
    public const double Xl = 24;
    public const double Xxl = 32;
}
