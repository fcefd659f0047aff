/*
 * Maps a group category to a fixed set of feature flags. Callers use Resolve directly or the two
 * Capabilities extension methods, which both forward to it. Each call builds a new record, and
 * records with the same flags compare equal.
 */
namespace Zentevio.Core.Models;

// Product rule: which capabilities a group type has. Ask here instead of
// switching on GroupCategory. Keep it a pure mapping.
public sealed record GroupCapabilities(
    bool SupportsTeams,
    bool SupportsClubHierarchy,
    bool SupportsTeamRoles,
    bool SupportsAdvancedFinance,
    bool SupportsFansAndFriends,
    bool SupportsMerchandise)
{
    /// <summary>
    /// Only sportsClub turns any flag on. other, and any value without its own arm (including
    /// numbers cast to the enum), get all flags false. A new category gains capabilities only by
    /// adding an arm here.
    /// </summary>
    public static GroupCapabilities Resolve(GroupCategory category) => category switch
    {
        GroupCategory.sportsClub => new GroupCapabilities(
            SupportsTeams: true,
            SupportsClubHierarchy: true,
            SupportsTeamRoles: true,
            SupportsAdvancedFinance: true,
            SupportsFansAndFriends: true,
            SupportsMerchandise: true),
        GroupCategory.other => new GroupCapabilities(
            SupportsTeams: false,
            SupportsClubHierarchy: false,
            SupportsTeamRoles: false,
            SupportsAdvancedFinance: false,
            SupportsFansAndFriends: false,
            SupportsMerchandise: false),
        _ => new GroupCapabilities(
            SupportsTeams: false,
            SupportsClubHierarchy: false,
            SupportsTeamRoles: false,
            SupportsAdvancedFinance: false,
            SupportsFansAndFriends: false,
            SupportsMerchandise: false)
    };
}

public static class GroupCapabilityExtensions
{
    /// <summary>
    /// Uses only the group's stored Category. Nothing else on the group, such as its plan, affects
    /// the result.
    /// </summary>
    public static GroupCapabilities Capabilities(this Group group) => GroupCapabilities.Resolve(group.Category);
    public static GroupCapabilities Capabilities(this GroupCategory category) => GroupCapabilities.Resolve(category);
}
