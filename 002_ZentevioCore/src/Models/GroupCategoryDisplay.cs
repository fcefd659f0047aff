/*
 * Gives a Danish label for the two known categories and the enum's own name for any other value.
 */
namespace Zentevio.Core.Models;

// Turns a GroupCategory into display text.
public static class GroupCategoryDisplay
{
    public static string Name(GroupCategory category) => category switch
    {
        GroupCategory.sportsClub => "Sportsklub",
        GroupCategory.other => "Anden type gruppe",
        _ => category.ToString()
    };
}
