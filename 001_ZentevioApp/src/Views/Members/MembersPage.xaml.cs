/*
 * Connects the member list page to its view model. Search text, filters and grid selection are
 * written into the view model. Its property change notices are queued onto the UI thread and
 * redraw the grid, the inspector and the invite area. Three flags mark the times when the page
 * itself is refilling combos or setting a toggle, so handlers that fire then return without
 * sending a command. The inspector shows one of three states: nothing selected, one member, or
 * bulk actions for several. Member edits go through view model commands, and the page reads state
 * back when the view model reports a change.
 */
using Zentevio.App.Localization;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Members;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zentevio.App.Views.Members;

/// <summary>
/// The group's member list. A searchable, filterable grid with an inspector for a selected
/// member: change their role, move them between teams, or remove them. Also the
/// home of the invitation code and the "add child" guardian action.
/// </summary>
public sealed partial class MembersPage : Page
{
    /// <summary>
    /// True while RefreshInspector fills the role and team combos and sets the admin toggle, so
    /// that their handlers do not treat these programmatic changes as user edits that would run
    /// SetTitle, SetTeam or ToggleAdmin.
    /// </summary>
    private bool _isUpdatingInspector;
    /// <summary>
    /// True while RefreshTeamCombos clears and refills the team filter, because clearing and
    /// reselecting items raises SelectionChanged.
    /// </summary>
    private bool _isUpdatingFilters;
    /// <summary>
    /// True while RefreshBulkActions rebuilds the bulk team combo, so the rebuild does not send a
    /// team change for the whole selection.
    /// </summary>
    private bool _isUpdatingBulk;

    public MembersViewModel ViewModel { get; }

    public MembersPage()
    {
        // The view model comes from the app host's service provider; GetRequiredService throws if
        // none is registered.
        ViewModel = App.Current.Host.Services.GetRequiredService<MembersViewModel>();
        // Must run before any named control is touched further down.
        InitializeComponent();

        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // Session changes can alter the team list and the group's invite code, so both areas are
        // rebuilt, queued on the page's dispatcher like the view model handler.
        ViewModel.Session.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(() =>
        {
            RefreshTeamCombos();
            RefreshInvite();
        });

        // Can raise RoleFilterCombo_SelectionChanged, which sets RoleFilter to the enum value at
        // position 0.
        RoleFilterCombo.SelectedIndex = 0;
        RefreshTeamCombos();
        RefreshList();
        RefreshInspector();
        RefreshInvite();
    }

    /// <summary>
    /// Only the listed property names cause a redraw; any other name is ignored. The work is queued
    /// with TryEnqueue so controls are only touched on the page's dispatcher thread.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e) => DispatcherQueue.TryEnqueue(() =>
    {
        switch (e.PropertyName)
        {
            case nameof(ViewModel.FilteredMembers):
                RefreshList();
                break;
            case nameof(ViewModel.SelectedMember):
            case nameof(ViewModel.SelectedMembers):
            case nameof(ViewModel.CanManage):
            case nameof(ViewModel.CanAdminister):
                RefreshInspector();
                RefreshInvite();
                break;
            case nameof(ViewModel.ErrorMessage):
                // The same message goes to both error texts because only one of the inspector and
                // bulk panels is visible at a time.
                InspectorErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                InspectorErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
                    ? Visibility.Collapsed : Visibility.Visible;
                BulkErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                BulkErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
                    ? Visibility.Collapsed : Visibility.Visible;
                break;
        }
    });

    private void RefreshList()
    {
        MembersDataGrid.ItemsSource = ViewModel.FilteredMembers;
        var count = ViewModel.FilteredMembers.Count;
        // Singular for exactly one member; zero and every other count use the plural form.
        MemberCountText.Text = count == 1 ? "1 medlem" : $"{count} medlemmer";
    }

    /// <summary>Rebuilds the team filter and inspector team combos from the session's teams.</summary>
    private void RefreshTeamCombos()
    {
        _isUpdatingFilters = true;
        var teams = ViewModel.Session.Teams;

        // Read before Items.Clear, which drops the selection.
        var previousTag = (TeamFilterCombo.SelectedItem as ComboBoxItem)?.Tag as string;
        TeamFilterCombo.Items.Clear();
        TeamFilterCombo.Items.Add(new ComboBoxItem { Content = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_wpl0cu", "Alle hold"), Tag = null });
        foreach (var team in teams)
            TeamFilterCombo.Items.Add(new ComboBoxItem { Content = team.Name, Tag = team.Id });
        TeamFilterCombo.SelectedIndex = 0;
        // The earlier choice is found again by team Id, not by position, because teams may have
        // been added, removed or reordered. If that team is gone, "Alle hold" stays selected, and
        // the view model stops filtering on it.
        if (previousTag is not null)
        {
            foreach (var item in TeamFilterCombo.Items.OfType<ComboBoxItem>())
            {
                if (item.Tag as string == previousTag)
                {
                    TeamFilterCombo.SelectedItem = item;
                    break;
                }
            }
        }
        _isUpdatingFilters = false;
        // The guarded handler skipped the changes made above, so the final choice is pushed to the
        // view model once here.
        ViewModel.TeamFilter = (TeamFilterCombo.SelectedItem as ComboBoxItem)?.Tag as string;

        // The inspector's team combo lists the same teams, so it is rebuilt too.
        RefreshInspector();
    }

    private void RefreshInspector()
    {
        // With several rows selected the grid handler leaves SelectedMember null, so the bulk
        // panel replaces the single-member view.
        if (ViewModel.SelectedMembers.Count > 1)
        {
            EmptyInspectorText.Visibility = Visibility.Collapsed;
            InspectorContent.Visibility = Visibility.Collapsed;
            BulkActionsContent.Visibility = Visibility.Visible;
            RefreshBulkActions();
            return;
        }

        BulkActionsContent.Visibility = Visibility.Collapsed;
        var member = ViewModel.SelectedMember;
        if (member is null)
        {
            EmptyInspectorText.Visibility = Visibility.Visible;
            InspectorContent.Visibility = Visibility.Collapsed;
            return;
        }

        // Set only after both early returns, so the flag is never left true on those paths.
        _isUpdatingInspector = true;
        EmptyInspectorText.Visibility = Visibility.Collapsed;
        InspectorContent.Visibility = Visibility.Visible;

        InspectorNameText.Text = member.Name;
        InspectorAvatarImage.SourceUri = member.AvatarUri;
        InspectorAvatarImage.FallbackText = member.Initials;
        InspectorDependentBadgeText.Visibility = member.IsDependent ? Visibility.Visible : Visibility.Collapsed;
        InspectorGuardiansSection.Visibility = member.IsDependent ? Visibility.Visible : Visibility.Collapsed;
        // For a non-dependent the list keeps its old ItemsSource, but the section is hidden.
        if (member.IsDependent)
            InspectorGuardiansList.ItemsSource = ViewModel.GuardianDisplayNames(member);

        // Role combo — the titles this group category can assign.
        var group = ViewModel.Session.Group;
        InspectorRoleCombo.Items.Clear();
        // The first item carries a null tag, and choosing it sends SetTitle with null.
        InspectorRoleCombo.Items.Add(new ComboBoxItem { Content = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_3jppe6", "Ingen"), Tag = null });
        if (group is not null)
        {
            foreach (var title in MemberTitleAssignable.For(group.Category))
                InspectorRoleCombo.Items.Add(new ComboBoxItem { Content = TitleDisplayName(title), Tag = title });
        }
        InspectorRoleCombo.SelectedIndex = 0;
        // If the member's title is not among the assignable titles for the category, no item
        // matches and the first item stays selected; for example, a title missing from the list
        // shows as the null-tag item.
        if (member.Title is not null)
        {
            foreach (var item in InspectorRoleCombo.Items.OfType<ComboBoxItem>())
            {
                if (item.Tag as string == member.Title)
                {
                    InspectorRoleCombo.SelectedItem = item;
                    break;
                }
            }
        }

        // Team combo.
        InspectorTeamCombo.Items.Clear();
        InspectorTeamCombo.Items.Add(new ComboBoxItem { Content = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_imhjuw", "Intet hold"), Tag = null });
        foreach (var team in ViewModel.Session.Teams)
            InspectorTeamCombo.Items.Add(new ComboBoxItem { Content = team.Name, Tag = team.Id });
        InspectorTeamCombo.SelectedIndex = 0;
        // The same search by team Id; a team that no longer exists leaves the null-tag item
        // selected.
        if (member.TeamId is not null)
        {
            foreach (var item in InspectorTeamCombo.Items.OfType<ComboBoxItem>())
            {
                if (item.Tag as string == member.TeamId)
                {
                    InspectorTeamCombo.SelectedItem = item;
                    break;
                }
            }
        }

        InspectorAdminToggle.IsOn = member.IsAdmin;

        // Permissions.
        InspectorRoleCombo.IsEnabled = ViewModel.CanAdminister;
        InspectorAdminToggle.IsEnabled = ViewModel.CanAdminister;
        InspectorTeamCombo.IsEnabled = ViewModel.CanManage;
        InspectorRemoveButton.IsEnabled = ViewModel.CanManage;
        _isUpdatingInspector = false;
    }

    private void RefreshInvite()
    {
        InviteButton.Visibility = ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;
        // Shows an empty string when there is no group or it has no code.
        InviteCodeText.Text = ViewModel.Session.Group?.InviteCode ?? string.Empty;
    }

    private string? InviteLinkUrl
    {
        get
        {
            var code = ViewModel.Session.Group?.InviteCode;
            // Null when the code is null, empty or whitespace, which the copy and email actions
            // use to leave the join address out. The code is inserted as it is, without escaping.
            return string.IsNullOrWhiteSpace(code) ? null : $"https://www.zentevio.example/join/{code}";
        }
    }

    private static void CopyToClipboard(string text)
    {
        // The text is wrapped in a DataPackage and set as the clipboard content.
        var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
        package.SetText(text);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
    }

    private void CopyInviteCode_Click(object sender, RoutedEventArgs e)
    {
        var code = ViewModel.Session.Group?.InviteCode;
        // With no code nothing is copied, and the click does nothing.
        if (!string.IsNullOrEmpty(code)) CopyToClipboard(code);
    }

    private void CopyInviteLink_Click(object sender, RoutedEventArgs e)
    {
        var link = InviteLinkUrl;
        if (link is not null) CopyToClipboard(link);
    }

    private async void SendInviteEmail_Click(object sender, RoutedEventArgs e)
    {
        var group = ViewModel.Session.Group;
        if (group is null) return;

        var subject = $"Invitation til {group.Name} på Zentevio";
        var lines = new List<string>
        {
            $"Du er inviteret til gruppen \"{group.Name}\" på Zentevio.",
            $"Invitationskode: {group.InviteCode}",
        };
        var link = InviteLinkUrl;
        if (link is not null) lines.Add($"Eller åbn direkte: {link}");
        // Lines are joined with a bare newline; the address line is present only when
        // InviteLinkUrl is not null.
        var body = string.Join("\n", lines);

        // Subject and body are percent-escaped with EscapeDataString, so spaces, quotes and
        // newlines survive inside the mailto URI. The recipient is left empty.
        await Windows.System.Launcher.LaunchUriAsync(
            new Uri($"mailto:?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body)}"));
    }

    private void RefreshBulkActions()
    {
        _isUpdatingBulk = true;
        var count = ViewModel.SelectedMembers.Count;
        BulkCountText.Text = $"{count} medlemmer valgt";

        BulkTeamCombo.Items.Clear();
        BulkTeamCombo.Items.Add(new ComboBoxItem { Content = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_imhjuw", "Intet hold"), Tag = null });
        foreach (var team in ViewModel.Session.Teams)
            BulkTeamCombo.Items.Add(new ComboBoxItem { Content = team.Name, Tag = team.Id });
        // No team is preselected, so picking any item, including the null-tag one, raises a change
        // and sends a command.
        BulkTeamCombo.SelectedIndex = -1;

        BulkTeamCombo.IsEnabled = ViewModel.CanManage;
        BulkRemoveButton.IsEnabled = ViewModel.CanManage;
        _isUpdatingBulk = false;
    }

    private void BulkTeamCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isUpdatingBulk) return;
        var teamId = (BulkTeamCombo.SelectedItem as ComboBoxItem)?.Tag as string;
        // The first item passes a null team Id to the command.
        ViewModel.SetTeamForSelectionCommand.Execute(teamId);
    }

    private async void BulkRemoveButton_Click(object sender, RoutedEventArgs e)
    {
        var n = ViewModel.SelectedMembers.Count;
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = $"Fjern {n} medlemmer fra gruppen?",
            PrimaryButtonText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_3f2meo", "Fjern"),
            CloseButtonText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Close,
        };
        // Close is the default button, so Enter cancels; only the primary button removes the
        // selection.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            ViewModel.RemoveSelectionFromGroupCommand.Execute(null);
    }

    /// <summary>
    /// Titles without a mapping are shown as their raw key.
    /// </summary>
    private static string TitleDisplayName(string title) => title switch
    {
        "treasurer" => "Kasserer",
        "leader" => "Leder",
        _ => title,
    };

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Runs on every text change, so the view model refilters per keystroke.
        ViewModel.SearchText = SearchBox.Text;
    }

    private void RoleFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The selected index is cast straight to MemberRoleFilter, so the order of the combo's
        // items must match the enum's order.
        ViewModel.RoleFilter = (MemberRoleFilter)RoleFilterCombo.SelectedIndex;
    }

    private void TeamFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isUpdatingFilters) return;
        ViewModel.TeamFilter = (TeamFilterCombo.SelectedItem as ComboBoxItem)?.Tag as string;
    }

    private void MembersDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only items of type Member are kept. With three rows selected, SelectedMembers holds all
        // three and SelectedMember becomes null, which sends the inspector to the bulk view.
        var selected = MembersDataGrid.SelectedItems.OfType<Member>().ToList();
        ViewModel.SelectedMembers = selected;
        ViewModel.SelectedMember = selected.Count == 1 ? selected[0] : null;
    }

    /// <summary>
    /// Offers the children the person is already a guardian of that are not yet in the group,
    /// or lets them create a new child with a name and an optional birthdate.
    /// </summary>
    private async void AddChildButton_Click(object sender, RoutedEventArgs e)
    {
        // Fetches the dependents the current user already has.
        var existing = await ViewModel.MyDependentsAsync();
        // Dependent Ids of members already in the group; those children are left out of the
        // offered list.
        var alreadyInGroup = ViewModel.Session.Members
            .Where(m => m.IsDependent)
            .Select(m => m.DependentId)
            .ToHashSet();
        var candidates = existing.Where(d => !alreadyInGroup.Contains(d.Id)).ToList();

        var nameBox = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_yjpgqa", "Navn") };
        var birthDatePicker = new CalendarDatePicker { PlaceholderText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_1bnukn0", "Fødselsdato (valgfrit)") };

        var panel = new StackPanel { Spacing = 10, Width = 320 };
        // With no candidates the first dialog is skipped and the new-child dialog opens directly.
        if (candidates.Count > 0)
        {
            panel.Children.Add(new TextBlock
            {
                Text = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_1i0oro6", "Tilføj et barn du allerede har"),
                FontSize = 12,
            });

            ComboBox childCombo = new()
            {
                PlaceholderText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_enia4h", "Vælg barn"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            foreach (var d in candidates)
                childCombo.Items.Add(new ComboBoxItem { Content = d.Name, Tag = d });
            panel.Children.Add(childCombo);

            var existingDialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_1phjf4v", "Tilføj barn"),
                Content = panel,
                PrimaryButtonText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_1c464lz", "Tilføj valgt barn"),
                SecondaryButtonText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_dl1jyz", "Opret nyt barn i stedet"),
                CloseButtonText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_g688h6", "Annullér"),
                DefaultButton = ContentDialogButton.Primary,
            };

            var result = await existingDialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                // If the primary button is pressed with no child chosen, the dialog closes and
                // nothing is enrolled.
                if ((childCombo.SelectedItem as ComboBoxItem)?.Tag is Dependent child)
                    ViewModel.EnrollExistingDependentCommand.Execute(child);
                return;
            }
            // Close or dismiss ends here; only the secondary button falls through to creating a
            // new child.
            if (result != ContentDialogResult.Secondary) return;
        }

        var newPanel = new StackPanel { Spacing = 10, Width = 320 };
        newPanel.Children.Add(nameBox);
        newPanel.Children.Add(birthDatePicker);
        var newDialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_nzatz9", "Opret nyt barn"),
            Content = newPanel,
            PrimaryButtonText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_1hc35gg", "Tilføj"),
            CloseButtonText = Localize.Get("AutoCs_Views_Members_MembersPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary,
        };

        if (await newDialog.ShowAsync() != ContentDialogResult.Primary) return;
        // A blank or whitespace name ends here without any message.
        if (string.IsNullOrWhiteSpace(nameBox.Text)) return;

        // Date is null when no birthdate was picked, which keeps the birthdate optional.
        ViewModel.AddDependentCommand.Execute(new NewDependentInput(nameBox.Text, birthDatePicker.Date));
    }

    private void InspectorRoleCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isUpdatingInspector) return;
        var newTitle = (InspectorRoleCombo.SelectedItem as ComboBoxItem)?.Tag as string;
        // The null-tag item sends null as the new title.
        ViewModel.SetTitleCommand.Execute(newTitle);
    }

    private void InspectorTeamCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isUpdatingInspector) return;
        var teamId = (InspectorTeamCombo.SelectedItem as ComboBoxItem)?.Tag as string;
        ViewModel.SetTeamCommand.Execute(teamId);
    }

    private void InspectorAdminToggle_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingInspector) return;
        // No argument is passed; the toggle's new IsOn value is not read here.
        ViewModel.ToggleAdminCommand.Execute(null);
    }

    private void InspectorRemoveButton_Click(object sender, RoutedEventArgs e)
    {
        // Acts on the view model's selected member, with no confirmation dialog here.
        ViewModel.RemoveMemberCommand.Execute(null);
    }

    private void RemoveGuardianButton_Click(object sender, RoutedEventArgs e)
    {
        // Needs a selected member with a DependentId, and a clicked button whose Tag is a string
        // holding the guardian's user Id; otherwise the click is ignored.
        if (ViewModel.SelectedMember?.DependentId is not { } dependentId) return;
        if (sender is not Button { Tag: string guardianUserId }) return;
        ViewModel.RemoveGuardianCommand.Execute(new RemoveGuardianInput(dependentId, guardianUserId));
    }
}
