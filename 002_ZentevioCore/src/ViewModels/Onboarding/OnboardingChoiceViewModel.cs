using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Navigation;

namespace Zentevio.Core.ViewModels.Onboarding;

public partial class OnboardingChoiceViewModel : ObservableObject
{
    private readonly INavigationService _navigation;

    public OnboardingChoiceViewModel(INavigationService navigation)
    {
        _navigation = navigation;
    }

    [RelayCommand]
    private void CreateGroup() => _navigation.NavigateTo(Routes.CreateGroup);

    /// <summary>
    /// No code is handed over, so the join page starts with an empty box.
    /// </summary>
    [RelayCommand]
    private void JoinGroup() => _navigation.NavigateTo(Routes.JoinGroup);

    [RelayCommand]
    private void BrowsePublicGroups() => _navigation.NavigateTo(Routes.BrowsePublicGroups);
}
