namespace Zentevio.Core.Models;

// Which member titles a group may hand out.
public static class MemberTitleAssignable
{
    /// <summary>
    /// Categories without a case get no assignable titles at all.
    /// </summary>
    public static IReadOnlyList<string> For(GroupCategory category) => category switch
    {
        GroupCategory.sportsClub => ["treasurer"], // Manageren ("leader") er implicit
        GroupCategory.other => ["treasurer", "leader"],
        _ => Array.Empty<string>()
    };
}
