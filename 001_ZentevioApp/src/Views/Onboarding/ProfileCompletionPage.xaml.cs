/*
 * Code-behind for the profile completion page: it resolves its view model from the app host's
 * services, then initializes it with an AppUser passed as the navigation parameter.
 */
using Zentevio.Core.ViewModels.Onboarding;
using Zentevio.Core.Models;

using Microsoft.UI.Xaml.Navigation;

using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Zentevio.App.Views.Onboarding;
public sealed partial class ProfileCompletionPage : Page
{
    public ProfileCompletionViewModel ViewModel { get; }

    public ProfileCompletionPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<ProfileCompletionViewModel>();
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter, including null, skips Initialize and leaves the view model as
        // resolved.
        if (e.Parameter is AppUser user)
        {
            ViewModel.Initialize(user);
        }
    }
}
