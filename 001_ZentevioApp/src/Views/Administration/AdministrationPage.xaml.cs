/*
 * Shows pending join requests to a moderator for approval or rejection, and a no-access message to
 * anyone else. The page takes its view model from the app's service container and redraws whenever
 * the request list or the moderator flag changes. Each button carries its request in its Tag and
 * passes it to the matching view-model command.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Administration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;

namespace Zentevio.App.Views.Administration
{
    public sealed partial class AdministrationPage : Page
    {
        public AdministrationViewModel ViewModel { get; }

        public AdministrationPage()
        {
            // Assigned before InitializeComponent, so markup that reads ViewModel finds it already
            // set.
            ViewModel = App.Current.Host.Services.GetRequiredService<AdministrationViewModel>();
            InitializeComponent();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            Refresh();
        }

        void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(AdministrationViewModel.JoinRequests) or nameof(AdministrationViewModel.IsModerator))
            {
                // Notifications may arrive off the UI thread, so Refresh is queued onto the page's
                // dispatcher.
                DispatcherQueue.TryEnqueue(Refresh);
            }
        }

        void Refresh()
        {
            NoAccessText.Visibility = ViewModel.IsModerator ? Visibility.Collapsed : Visibility.Visible;
            // Three outcomes: a non-moderator sees only NoAccessText, a moderator with zero
            // requests sees EmptyText, and one or more requests shows the list.
            var hasRequests = ViewModel.IsModerator && ViewModel.JoinRequests.Count > 0;
            JoinRequestsListView.Visibility = hasRequests ? Visibility.Visible : Visibility.Collapsed;
            EmptyText.Visibility = ViewModel.IsModerator && !hasRequests ? Visibility.Visible : Visibility.Collapsed;

            JoinRequestsListView.ItemsSource = ViewModel.JoinRequests;
        }

        void Approve_Click(object sender, RoutedEventArgs e)
        {
            // A click whose sender has no JoinRequest in its Tag does nothing.
            if (sender is FrameworkElement element && element.Tag is JoinRequest request)
            {
                ViewModel.ApproveJoinRequestCommand.Execute(request);
            }
        }

        void Reject_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.Tag is JoinRequest request)
            {
                ViewModel.RejectJoinRequestCommand.Execute(request);
            }
        }
    }
}
