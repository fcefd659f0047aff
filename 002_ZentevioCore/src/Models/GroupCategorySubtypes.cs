/*
 * Holds the Danish sub-type suggestion lists and picks one by category. Both lists end with the
 * catch-all "Andet".
 */
namespace Zentevio.Core.Models;

// Free-form sub-type suggestions per group category — the list the picker
// offers.
public static class GroupCategorySubtypes
{
    /// <summary>
    /// Static and shared by all callers. Entries are returned in exactly this order.
    /// </summary>
    public static readonly IReadOnlyList<string> SportsClub =
    [
        "Fodbold", "Håndbold", "Badminton", "Basketball", "Volleyball",
        "Bordtennis", "Tennis", "Padel", "Squash", "Svømning",
        "Atletik/Løb", "Cykling", "Golf", "Ridning", "Gymnastik",
        "Ishockey", "Skøjteløb", "Kampsport", "Boksning", "Brydning",
        "Sejlsport", "Roning", "Kajak/Kano", "Dykning", "Klatring",
        "Skydning", "Bueskydning", "Styrketræning/Fitness", "Dans",
        "Rulleskøjteløb", "Ski/Snowboard", "Petanque", "Curling",
        "Rugby", "Amerikansk fodbold", "Cricket", "Esport", "Andet"
    ];

    public static readonly IReadOnlyList<string> Other =
    [
        "Venneflok", "Familie", "Rejsegruppe", "Bogklub", "Spilklub",
        "Musik/Band/Kor", "Kollegie/Bofællesskab", "Studiegruppe", "Arbejdsgruppe",
        "Forening", "Fest/Event", "Hobby/Interessefællesskab", "Spejder", "Andet"
    ];

    /// <summary>
    /// Any category other than sportsClub, including values without an arm, gets the Other list. A
    /// new category therefore falls back to it until it gets its own arm.
    /// </summary>
    public static IReadOnlyList<string> For(GroupCategory category) => category switch
    {
        GroupCategory.sportsClub => SportsClub,
        _ => Other
    };
}
