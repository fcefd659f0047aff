/*
 * Keeps a team list and an inspector panel in step with a view model resolved from the app's
 * service container. View-model and session property changes are queued onto the dispatcher, where
 * they rebuild the list, refresh the inspector or show the error text. Picking a list item sets
 * the view model's selected team. The inspector buttons and the two dialogs pass renames,
 * creations and confirmed deletions to the view model's commands, and admin status decides which
 * editing controls are enabled or shown.
 */
using CommunityToolkit.Mvvm.Input;
using Zentevio.App.Localization;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Teams;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;

namespace Zentevio.App.Views.Teams;

/// <summary>Teams page with an inline master‑detail inspector (rename / create / delete).</summary>
public sealed partial class TeamsPage : Page
{
    public Zentevio.Core.ViewModels.Teams.TeamsViewModel ViewModel { get; }

    /// <summary>Set while the team list is rebuilt, so clearing its selection doesn't close the open team.</summary>
    private bool _isRefreshingList;

    public TeamsPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<Zentevio.Core.ViewModels.Teams.TeamsViewModel>();
        this.InitializeComponent();

        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // Any session property change, whatever its name, redraws both the list and the inspector,
        // since both read admin status and team data.
        ViewModel.Session.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(() => { RefreshList(); RefreshInspector(); });

        // Fills the page once at construction, because no change event has fired yet.
        RefreshList();
        RefreshInspector();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Updates are queued on the page's dispatcher, so events raised on another thread still
        // touch controls only on the UI thread.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.SelectedTeam):
                    RefreshInspector();
                    break;
                case nameof(ViewModel.ErrorMessage):
                    InspectorErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                    InspectorErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                    break;
            }
        });
    }

    private void RefreshList()
    {
        // A new source clears the selection; the open team is selected again.
        var teams = ViewModel.SortedTeams;
        _isRefreshingList = true;
        TeamsListView.ItemsSource = teams;
        // Teams are matched by Id rather than by reference, so a rebuilt list of new instances
        // still finds the open team. If no team is open or it is gone, FirstOrDefault returns null
        // and nothing is selected.
        TeamsListView.SelectedItem = teams.FirstOrDefault(t => t.Id == ViewModel.SelectedTeam?.Id);
        _isRefreshingList = false;
        CreateTeamButton.Visibility = ViewModel.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RefreshInspector()
    {
        var team = ViewModel.SelectedTeam;
        if (team is null)
        {
            EmptyInspectorText.Visibility = Visibility.Visible;
            InspectorContent.Visibility = Visibility.Collapsed;
            return;
        }

        EmptyInspectorText.Visibility = Visibility.Collapsed;
        InspectorContent.Visibility = Visibility.Visible;
        InspectorNameBox.Text = team.Name;

        var count = ViewModel.MemberCount(team.Id);
        // A count of 1 gives "1 medlem", while 0 or 3 give "0 medlemmer" or "3 medlemmer".
        InspectorMemberCountText.Text = count == 1 ? "1 medlem" : $"{count} medlemmer";

        // Non-admins can still see the team but cannot rename or delete it.
        InspectorNameBox.IsEnabled = ViewModel.IsAdmin;
        InspectorSaveButton.IsEnabled = ViewModel.IsAdmin;
        InspectorDeleteButton.IsEnabled = ViewModel.IsAdmin;
    }

    private void TeamsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isRefreshingList) return;
        // A cleared selection or a non-Team item sets SelectedTeam to null, which shows the
        // empty-inspector text.
        ViewModel.SelectedTeam = TeamsListView.SelectedItem as Team;
    }

    private void InspectorSaveButton_Click(object sender, RoutedEventArgs e)
        => ViewModel.RenameTeamCommand.Execute(InspectorNameBox.Text);

    private async void InspectorDeleteButton_Click(object sender, RoutedEventArgs e)
    {
        var team = ViewModel.SelectedTeam;
        if (team is null) return;

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = $"Slet holdet \"{team.Name}\"?",
            Content = Localize.Get("AutoCs_Views_Teams_TeamsPage_xaml_cs_u9mrto", "Medlemmer mister deres holdtilknytning - de slettes ikke."),
            PrimaryButtonText = Localize.Get("AutoCs_Views_Teams_TeamsPage_xaml_cs_yjzo6j", "Slet"),
            CloseButtonText = Localize.Get("AutoCs_Views_Teams_TeamsPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Close
        };

        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            ViewModel.DeleteTeamCommand.Execute(null);
    }

    private async void CreateTeamButton_Click(object sender, RoutedEventArgs e)
    {
        var nameBox = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Teams_TeamsPage_xaml_cs_1t2b6gt", "Holdnavn") };
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localize.Get("AutoCs_Views_Teams_TeamsPage_xaml_cs_aurvti", "Opret hold"),
            Content = nameBox,
            PrimaryButtonText = Localize.Get("AutoCs_Views_Teams_TeamsPage_xaml_cs_3lny3d", "Opret"),
            CloseButtonText = Localize.Get("AutoCs_Views_Teams_TeamsPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary
        };

        // Enter creates because Primary is the default button. A blank or whitespace-only name is
        // dropped without any message.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary && !string.IsNullOrWhiteSpace(nameBox.Text))
            ViewModel.CreateTeamCommand.Execute(nameBox.Text);
    }
}
