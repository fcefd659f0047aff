/*
 * Hosts the signed-in group view: a NavigationView sidebar and a content frame showing the page
 * for the selected destination, or PlaceholderPage when none is mapped. OnNavigatedTo receives the
 * Group, initializes the view model and starts push registration. The header and menu are filled
 * only after both the parameter and Loaded have arrived. After that, every session store change
 * refreshes the header on the UI thread, and a Group change rebuilds the menu, which then
 * navigates to the view model's selected destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zentevio.App.Navigation;
using Zentevio.App.Views.Activities;
using Zentevio.App.Views.Administration;
using Zentevio.App.Views.Communication;
using Zentevio.App.Views.Dashboard;
using Zentevio.App.Views.Events;
using Zentevio.App.Views.Files;
using Zentevio.App.Views.Finance;
using Zentevio.App.Views.Posts;
using Zentevio.App.Views.Profile;
using Zentevio.App.Views.Shop;
using Zentevio.App.Views.TeamFund;
using Zentevio.App.Views.Teams;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;
using Zentevio.Core.Stores;
using Zentevio.Core.ViewModels.Shell;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Views.Shell;

// Hubet: NavigationView-sidebar + indholds-Frame. _pendingGroup/_isLoaded/
// OnGroupReady håndterer at Loaded og OnNavigatedTo kan komme i vilkårlig
// rækkefølge.
public sealed partial class ShellPage : Page
{
    public ShellViewModel ViewModel { get; }

    // Virkelige sider — resten er PlaceholderPage-shimmen indtil de bygges.
    private static readonly Dictionary<SidebarDestination, Type> RealPages = new()
    {
        [SidebarDestination.Dashboard] = typeof(DashboardPage),
        [SidebarDestination.Activities] = typeof(ActivitiesPage),
        [SidebarDestination.Events] = typeof(EventsPage),
        [SidebarDestination.Members] = typeof(Members.MembersPage),
        [SidebarDestination.Teams] = typeof(TeamsPage),
        [SidebarDestination.TeamFund] = typeof(TeamFundPage),
        [SidebarDestination.Messages] = typeof(MessagesPage),
        [SidebarDestination.Posts] = typeof(PostsPage),
        [SidebarDestination.Files] = typeof(FilesPage),
        [SidebarDestination.Economy] = typeof(FinancePage),
        [SidebarDestination.Shop] = typeof(ShopPage),
        [SidebarDestination.Administration] = typeof(AdministrationPage),
        [SidebarDestination.Profile] = typeof(ProfilePage),
    };

    /// <summary>
    /// Resolved during field initialization, so it is ready before the constructor body and the
    /// first header refresh.
    /// </summary>
    private readonly ILocalizationService _localization =
        App.Current.Host.Services.GetRequiredService<ILocalizationService>();

    /// <summary>
    /// Keeps OnGroupReady from adding a second set of menu items when Loaded fires again after the
    /// page re-enters the tree.
    /// </summary>
    private bool _menuBuilt;
    private bool _isLoaded;
    /// <summary>
    /// Non-null once a Group parameter has been received; ShellPage_Loaded uses it to tell whether
    /// OnGroupReady can run yet.
    /// </summary>
    private Group? _pendingGroup;

    public ShellPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<ShellViewModel>();
        InitializeComponent();
        ViewModel.Session.PropertyChanged += Session_PropertyChanged;
        Loaded += ShellPage_Loaded;
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is not Group group) return;

        // Initialize først, derefter OnGroupReady hvis Loaded allerede har fyret.
        ViewModel.Initialize(group);
        // Started without awaiting, so navigation never waits on push registration.
        _ = RegisterForPushAsync();

        _pendingGroup = group;
        if (_isLoaded) OnGroupReady();
    }

    // The user is signed in once the shell shows a group. Push is best effort: without a channel
    // the app works as before, so any failure is dropped.
    private static async Task RegisterForPushAsync()
    {
        try
        {
            await App.Current.Host.Services.GetRequiredService<IPushService>().RegisterForPushAsync();
        }
        catch
        {
        }
    }

    private void ShellPage_Loaded(object sender, RoutedEventArgs e)
    {
        _isLoaded = true;
        // If OnNavigatedTo has not delivered a group yet, nothing happens here and OnNavigatedTo
        // calls OnGroupReady later.
        if (_pendingGroup is not null) OnGroupReady();
    }

    // Kaldes når både Loaded er fyret OG vi har fået parameteren — uanset
    // rækkefølge.
    private void OnGroupReady()
    {
        RefreshHeader();
        RefreshLoadingOverlay();
        if (!_menuBuilt)
        {
            BuildMenuItems();
            _menuBuilt = true;
        }
    }

    private void Session_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Event kan komme på en baggrundstråd — dispatch til DispatcherQueue
        // inden UI røres.
        DispatcherQueue.TryEnqueue(RefreshHeader);
        // The old items are cleared first so the rebuild, which includes the new group's shop
        // setting, does not append to them.
        if (e.PropertyName == nameof(GroupSessionStore.Group))
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                Nav.MenuItems.Clear();
                BuildMenuItems();
                _menuBuilt = true;
            });
        }
        if (e.PropertyName == nameof(GroupSessionStore.ListenerErrorMessage))
        {
            DispatcherQueue.TryEnqueue(RefreshListenerError);
        }
        if (e.PropertyName == nameof(GroupSessionStore.IsInitialLoadComplete))
        {
            DispatcherQueue.TryEnqueue(RefreshLoadingOverlay);
        }
    }

    private void RefreshLoadingOverlay()
    {
        // The overlay stays visible until the session store reports its first load complete.
        LoadingOverlay.Visibility = ViewModel.Session.IsInitialLoadComplete
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private void RefreshHeader()
    {
        var group = ViewModel.Session.Group;
        if (group is null) return;

        GroupNameText.Text = group.Name;
        GroupRoleText.Text = ViewModel.RoleTitle;

        var memberCount = ViewModel.Session.Members.Count;
        // One member picks the singular key and gives "1 medlem"; three pick the plural key and
        // give "3 medlemmer". Zero also counts as plural.
        var countKey = memberCount == 1 ? "Sidebar_MemberCountSingular" : "Sidebar_MemberCountPlural";
        var countFormat = _localization.GetString(countKey, memberCount == 1 ? "{0} medlem" : "{0} medlemmer");
        GroupMemberCountText.Text = string.Format(countFormat, memberCount);

        // An empty or missing logo URL clears the image source, leaving the fallback letter.
        GroupAvatarImage.SourceUri = string.IsNullOrEmpty(group.LogoUrl) ? null : new Uri(group.LogoUrl);
        // The first character of the name, upper-cased, for example "a" from "aalborg" gives "A";
        // an empty name gives empty text.
        GroupAvatarImage.FallbackText = group.Name.Length > 0 ? group.Name[..1].ToUpperInvariant() : string.Empty;
    }

    private void RefreshListenerError()
    {
        var message = ViewModel.Session.ListenerErrorMessage;
        ListenerErrorBar.Message = message ?? string.Empty;
        // The error bar opens only for a non-empty message and closes again when the message is
        // cleared.
        ListenerErrorBar.IsOpen = !string.IsNullOrEmpty(message);
    }

    private void BuildMenuItems()
    {
        foreach (var section in SidebarSections.All)
        {
            Nav.MenuItems.Add(new NavigationViewItemHeader
            {
                Content = SidebarCatalog.SectionTitle(section, _localization),
            });

            // Destinations appear in the order SidebarSections gives them, each under its section
            // header.
            foreach (var destination in SidebarSections.Destinations(section))
            {
                // Shop kun for grupper der har komponenten; udeladt frem for
                // deaktiveret.
                if (destination == SidebarDestination.Shop && ViewModel.Session.Group?.AllowsShop != true) continue;

                var item = new NavigationViewItem
                {
                    Content = SidebarCatalog.DestinationTitle(destination, _localization),
                    Icon = new SymbolIcon(SidebarCatalog.DestinationSymbol(destination)),
                    Tag = destination,
                };
                Nav.MenuItems.Add(item);
                // The item matching the view model's selection is marked, so the sidebar highlight
                // survives a rebuild.
                if (destination == ViewModel.SelectedDestination) Nav.SelectedItem = item;
            }
        }

        // Navigates explicitly after building, so the content frame shows the selected destination
        // even without a selection event.
        NavigateTo(ViewModel.SelectedDestination);
    }

    private void Nav_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // Only items whose Tag holds a SidebarDestination navigate; headers carry no such tag.
        if (args.SelectedItem is NavigationViewItem { Tag: SidebarDestination destination })
        {
            NavigateTo(destination);
        }
    }

    private void NavigateTo(SidebarDestination destination)
    {
        ViewModel.SelectedDestination = destination;
        // Destinations missing from RealPages fall back to PlaceholderPage.
        var pageType = RealPages.TryGetValue(destination, out var realPage) ? realPage : typeof(PlaceholderPage);
        // The destination is passed as the navigation parameter, which PlaceholderPage needs for
        // its title.
        ContentFrame.Navigate(pageType, destination);
    }
}
