/*
 * Fetches the public group list each time the page is navigated to and turns button clicks into
 * join requests, both through a view model taken from the app host's service container.
 */
using Zentevio.Core.ViewModels.Onboarding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Zentevio.Core.Models;

namespace Zentevio.App.Views.Onboarding;

public sealed partial class BrowsePublicGroupsPage : Page
{
    public BrowsePublicGroupsViewModel ViewModel { get; }

    public BrowsePublicGroupsPage()
    {
        // GetRequiredService throws if the view model isn't registered.
        ViewModel = App.Current.Host.Services.GetRequiredService<BrowsePublicGroupsViewModel>();
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await ViewModel.RefreshCommand.ExecuteAsync(null);
    }

    private async void RequestToJoin_Click(object sender, RoutedEventArgs e)
    {
        // Clicks from an element whose Tag doesn't hold a Group do nothing.
        if (sender is FrameworkElement button && button.Tag is Group group)
        {
            await ViewModel.RequestToJoinCommand.ExecuteAsync(group);
        }
    }
}
