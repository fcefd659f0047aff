namespace Zentevio.Core.Navigation;

/// <summary>
/// Top-level destinations reachable from the sidebar.
/// </summary>
public enum SidebarDestination
{
    Dashboard,
    Activities,
    Members,
    Teams,
    TeamFund,
    Messages,
    Posts,
    Events,
    Files,
    Economy,
    Shop,
    FansAndFriends,
    Administration,
    Profile,
}

/// <summary>Which group of sidebar destinations a destination belongs to.</summary>
public enum SidebarSection
{
    Group,
    Communication,
    Content,
    Administration,
    Account,
}
