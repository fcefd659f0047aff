using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Navigation;

namespace Zentevio.Core.ViewModels.Onboarding;

public partial class WelcomeViewModel : ObservableObject
{
    private readonly IOnboardingLocalState _onboardingState;
    private readonly INavigationService _navigation;

    public WelcomeViewModel(IOnboardingLocalState onboardingState, INavigationService navigation)
    {
        _onboardingState = onboardingState;
        _navigation = navigation;
    }

    /// <summary>
    /// Marked seen first, so the next start (and the coordinator) goes straight to Login.
    /// </summary>
    [RelayCommand]
    private void Continue()
    {
        _onboardingState.MarkWelcomeSeen();
        _navigation.NavigateTo(Routes.Login);
    }
}
