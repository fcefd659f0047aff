/*
 * Page code-behind that resolves its view model from the app host's services, then passes it the
 * navigation parameter on each arrival.
 */
using Zentevio.Core.ViewModels.Onboarding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Zentevio.App.Views.Onboarding;

public sealed partial class JoinGroupPage : Page
{
    public JoinGroupViewModel ViewModel { get; }

    public JoinGroupPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<JoinGroupViewModel>();
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A parameter that is not a string reaches Initialize as null.
        ViewModel.Initialize(e.Parameter as string);
    }
}
