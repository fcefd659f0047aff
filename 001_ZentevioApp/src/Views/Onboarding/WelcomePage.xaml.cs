/*
 * Code-behind for the welcome page, which resolves its view model from the app host's service
 * provider before loading its XAML components.
 */
using Zentevio.Core.ViewModels.Onboarding;

using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Zentevio.App.Views.Onboarding;
public sealed partial class WelcomePage : Page
{
    public WelcomeViewModel ViewModel { get; }

    public WelcomePage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<WelcomeViewModel>();
        InitializeComponent();
    }
}
