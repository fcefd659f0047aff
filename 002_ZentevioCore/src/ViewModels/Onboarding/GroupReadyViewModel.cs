using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;

namespace Zentevio.Core.ViewModels.Onboarding;

/// <summary>
/// Shows the new group with its invite code to share, then enters it.
/// </summary>
public partial class GroupReadyViewModel : ObservableObject
{
    private readonly INavigationService _navigation;

    public GroupReadyViewModel(INavigationService navigation)
    {
        _navigation = navigation;
    }

    [ObservableProperty]
    private Group? _group;

    public void Initialize(Group group) => Group = group;

    [RelayCommand]
    private void Continue()
    {
        // The shell starts the group's session from the Group it is handed.
        if (Group != null)
        {
            _navigation.NavigateTo(Routes.Shell, Group);
        }
    }
}
