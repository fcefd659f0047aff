using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;

namespace Zentevio.Core.ViewModels.Onboarding;

/// <summary>
/// Creates a group through createGroup; the caller becomes its admin and it becomes their active group.
/// </summary>
public partial class CreateGroupViewModel : ObservableObject
{
    private readonly IFunctionsService _functions;
    private readonly INavigationService _navigation;

    /// <summary>
    /// One token per screen: a retry after a lost reply gets the group already made, not a second one.
    /// </summary>
    private readonly string _creationToken = Guid.NewGuid().ToString("N");

    public CreateGroupViewModel(IFunctionsService functions, INavigationService navigation)
    {
        _functions = functions;
        _navigation = navigation;
    }

    [ObservableProperty]
    private string _name = string.Empty;

    public IReadOnlyList<GroupCategory> Categories { get; } = Enum.GetValues<GroupCategory>();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AvailableSubtypes))]
    private GroupCategory _selectedCategory;

    public IReadOnlyList<string> AvailableSubtypes => GroupCategorySubtypes.For(SelectedCategory);

    [ObservableProperty]
    private string? _subtype;

    [ObservableProperty]
    private bool _isAdultsOnly;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    // A subtype picked for another category is not in the new list.
    partial void OnSelectedCategoryChanged(GroupCategory value) => Subtype = null;

    [RelayCommand]
    private async Task CreateAsync()
    {
        if (IsBusy)
        {
            return;
        }

        var name = Name.Trim();
        if (name.Length == 0)
        {
            ErrorMessage = "Giv gruppen et navn.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // Firestore stores the category by its enum name.
            var response = await _functions.CallAsync<CreateGroupRequest, CreateGroupResponse>(
                "createGroup",
                new CreateGroupRequest(
                    name, SelectedCategory.ToString(), Subtype ?? string.Empty, _creationToken,
                    new Dictionary<string, string>(), IsAdultsOnly));

            var group = new Group
            {
                Id = response.GroupId,
                InviteCode = response.InviteCode,
                Name = name,
                Category = SelectedCategory,
                Subtype = Subtype ?? string.Empty,
                IsAdultsOnly = IsAdultsOnly,
            };
            // A club starts with its first team; a group without teams is ready at once.
            _navigation.NavigateTo(
                SelectedCategory.Capabilities().SupportsTeams ? Routes.CreateFirstTeam : Routes.GroupReady,
                group);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
