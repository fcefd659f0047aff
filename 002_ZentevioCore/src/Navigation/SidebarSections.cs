namespace Zentevio.Core.Navigation;

/// <summary>
/// Central definition of which destinations live in each sidebar section.
/// </summary>
public static class SidebarSections
{
    /// <summary>
    /// Every section in fixed display order.
    /// </summary>
    public static readonly IReadOnlyList<SidebarSection> All =
    [
        SidebarSection.Group,
        SidebarSection.Communication,
        SidebarSection.Content,
        SidebarSection.Administration,
        SidebarSection.Account,
    ];

    /// <summary>
    /// Destinations belonging to <paramref name="section"/>, in display order.
    /// No visibility or permission filtering is applied here; an unknown
    /// section yields an empty list.
    /// </summary>
    public static IReadOnlyList<SidebarDestination> Destinations(this SidebarSection section) => section switch
    {
        SidebarSection.Group =>
        [
            SidebarDestination.Dashboard,
            SidebarDestination.Activities,
            SidebarDestination.Members,
            SidebarDestination.Teams,
            SidebarDestination.TeamFund,
        ],
        SidebarSection.Communication =>
        [
            SidebarDestination.Messages,
            SidebarDestination.Posts,
        ],
        SidebarSection.Content =>
        [
            SidebarDestination.Events,
            SidebarDestination.Files,
            SidebarDestination.FansAndFriends,
        ],
        SidebarSection.Administration =>
        [
            SidebarDestination.Economy,
            SidebarDestination.Shop,
            SidebarDestination.Administration,
        ],
        SidebarSection.Account =>
        [
            SidebarDestination.Profile,
        ],
        _ => [],
    };
}
