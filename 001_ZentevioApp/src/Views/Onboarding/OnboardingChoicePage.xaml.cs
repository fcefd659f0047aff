/*
 * Page code-behind that resolves its view model from the app host's service container, which
 * throws if that type is not registered.
 */
using Zentevio.Core.ViewModels.Onboarding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Views.Onboarding;

public sealed partial class OnboardingChoicePage : Page
{
    public OnboardingChoiceViewModel ViewModel { get; }

    public OnboardingChoicePage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<OnboardingChoiceViewModel>();
        InitializeComponent();
    }
}
