/*
 * Code-behind for the dashboard page that resolves its view model from the app's service container
 * and copies view-model and session state into named controls. Property changes from either source
 * are queued onto the UI thread's dispatcher and routed to a greeting update, the group summary or
 * the activity-and-posts feed. Both refreshes run once during construction, before loading starts.
 */
using Zentevio.Core.ViewModels.Dashboard;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.ComponentModel;

namespace Zentevio.App.Views.Dashboard;

public sealed partial class DashboardPage : Page
{
    public DashboardViewModel ViewModel { get; }

    public DashboardPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<DashboardViewModel>();
        // Subscriptions come after InitializeComponent because the handlers write to named
        // controls that exist only once it has run.
        this.InitializeComponent();
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // Any session property change, whatever its name, refreshes the group name and member
        // count.
        ViewModel.Session.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(RefreshGroup);
        RefreshGroup();
        RefreshFeed();
        ViewModel.LoadAsync();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Handlers can be raised off the UI thread, so control updates are queued onto the page's
        // dispatcher; names not listed below are ignored.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(DashboardViewModel.Greeting):
                    GreetingText.Text = ViewModel.Greeting;
                    break;
                case nameof(DashboardViewModel.NextActivity):
                case nameof(DashboardViewModel.LaterActivities):
                case nameof(DashboardViewModel.RecentPosts):
                    RefreshFeed();
                    break;
            }
        });
    }

    private void RefreshGroup()
    {
        GroupNameText.Text = ViewModel.Session.Group?.Name ?? string.Empty;
        MemberCountText.Text = ViewModel.Session.Members.Count.ToString();
    }

    private void RefreshFeed()
    {
        var next = ViewModel.NextActivity;
        NextActivitySection.Visibility = next is null ? Visibility.Collapsed : Visibility.Visible;
        if (next is not null)
        {
            NextActivityTitleText.Text = next.Title;
            NextActivitySubtitleText.Text = $"{next.StartDateDisplay} · {next.TypeDisplayName}";
        }

        LaterActivitiesSection.Visibility = ViewModel.LaterActivities.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        LaterActivitiesListView.ItemsSource = ViewModel.LaterActivities;

        PostsSection.Visibility = ViewModel.RecentPosts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        RecentPostsListView.ItemsSource = ViewModel.RecentPosts;

        // The all-clear border is shown only when there is no next activity, no later activities
        // and no posts.
        var anyContent = next is not null || ViewModel.LaterActivities.Count > 0 || ViewModel.RecentPosts.Count > 0;
        AllClearBorder.Visibility = anyContent ? Visibility.Collapsed : Visibility.Visible;
    }
}
