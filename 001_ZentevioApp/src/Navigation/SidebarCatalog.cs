/*
 * Maps sidebar sections and destinations to display titles and icons. Each title comes from the
 * localization service by a fixed resource key, with a Danish default passed in. When the key is
 * missing or empty, GetString returns that default, so the sidebar still shows readable text
 * without resource files. Each switch ends with a discard arm, so a new enum value shows its name
 * or a page icon instead of throwing.
 */
using Zentevio.Core.Abstractions;
using Zentevio.Core.Navigation;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Navigation;

/// <summary>
/// Stateless and static, so callers pass the localization service in on every title call rather
/// than the catalog holding one.
/// </summary>
public static class SidebarCatalog
{
    /// <summary>
    /// Each section has its own "Sidebar_Section_" key. For example, Communication with no resource
    /// entry shows "Kommunikation", and an enum value without an arm shows its ToString name.
    /// </summary>
    public static string SectionTitle(SidebarSection section, ILocalizationService localization) => section switch
    {
        SidebarSection.Group => localization.GetString("Sidebar_Section_Group", "Gruppen"),
        SidebarSection.Communication => localization.GetString("Sidebar_Section_Communication", "Kommunikation"),
        SidebarSection.Content => localization.GetString("Sidebar_Section_Content", "Indhold"),
        SidebarSection.Administration => localization.GetString("Sidebar_Section_Administration", "Administration"),
        SidebarSection.Account => localization.GetString("Sidebar_Section_Account", "Konto"),
        _ => section.ToString()
    };

    /// <summary>
    /// Dashboard reads the "Sidebar_Dashboard" key and shows "Oversigt", so keep that key in the
    /// resource files. A destination with no arm shows its raw enum name.
    /// </summary>
    public static string DestinationTitle(SidebarDestination destination, ILocalizationService localization) => destination switch
    {
        SidebarDestination.Dashboard => localization.GetString("Sidebar_Dashboard", "Oversigt"),
        SidebarDestination.Activities => localization.GetString("Sidebar_Activities", "Aktiviteter"),
        SidebarDestination.Members => localization.GetString("Sidebar_Members", "Medlemmer"),
        SidebarDestination.Teams => localization.GetString("Sidebar_Teams", "Hold"),
        SidebarDestination.TeamFund => localization.GetString("Sidebar_TeamFund", "Fælleskassen"),
        SidebarDestination.Messages => localization.GetString("Sidebar_Messages", "Beskeder"),
        SidebarDestination.Posts => localization.GetString("Sidebar_Posts", "Opslag"),
        SidebarDestination.Events => localization.GetString("Sidebar_Events", "Events"),
        SidebarDestination.Files => localization.GetString("Sidebar_Files", "Filer & medier"),
        SidebarDestination.Economy => localization.GetString("Sidebar_Economy", "Økonomi"),
        SidebarDestination.Shop => localization.GetString("Sidebar_Shop", "Shop"),
        SidebarDestination.FansAndFriends => localization.GetString("Sidebar_FansAndFriends", "Fans & Friends"),
        SidebarDestination.Administration => localization.GetString("Sidebar_Administration", "Administration"),
        SidebarDestination.Profile => localization.GetString("Sidebar_Profile", "Min profil"),
        _ => destination.ToString()
    };

    /// <summary>
    /// Icons need not be unique: Dashboard and Events both use ViewAll, and Teams and Profile both
    /// use Contact. Unmapped destinations get Symbol.Page.
    /// </summary>
    public static Symbol DestinationSymbol(SidebarDestination destination) => destination switch
    {
        SidebarDestination.Dashboard => Symbol.ViewAll,
        SidebarDestination.Activities => Symbol.Calendar,
        SidebarDestination.Members => Symbol.People,
        SidebarDestination.Teams => Symbol.Contact,
        SidebarDestination.TeamFund => Symbol.AllApps,
        SidebarDestination.Messages => Symbol.Message,
        SidebarDestination.Posts => Symbol.Mail,
        SidebarDestination.Events => Symbol.ViewAll,
        SidebarDestination.Files => Symbol.Folder,
        SidebarDestination.Economy => Symbol.List,
        SidebarDestination.Shop => Symbol.Shop,
        SidebarDestination.FansAndFriends => Symbol.Favorite,
        SidebarDestination.Administration => Symbol.Setting,
        SidebarDestination.Profile => Symbol.Contact,
        _ => Symbol.Page
    };
}
