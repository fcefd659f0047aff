using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;

namespace Zentevio.Core.ViewModels.Onboarding;

/// <summary>
/// A signed-in user without a name gives one here before going on into the app.
/// </summary>
public partial class ProfileCompletionViewModel : ObservableObject
{
    private readonly IFunctionsService _functions;
    private readonly IAppFlowCoordinator _appFlowCoordinator;

    /// <summary>
    /// The profile as the coordinator read it (or a new one), so a save keeps what it already holds.
    /// </summary>
    private AppUser? _user;

    public ProfileCompletionViewModel(IFunctionsService functions, IAppFlowCoordinator appFlowCoordinator)
    {
        _functions = functions;
        _appFlowCoordinator = appFlowCoordinator;
    }

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    public void Initialize(AppUser user)
    {
        _user = user;
        Name = user.Name;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (IsBusy)
        {
            return;
        }

        var trimmedName = Name.Trim();
        if (trimmedName.Length == 0)
        {
            ErrorMessage = "Skriv dit navn.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // updateProfile creates users/{uid} (with e-mail and createdAt) when it is missing.
            await _functions.CallAsync<UpdateProfileRequest, UpdateProfileResponse>(
                "updateProfile",
                new UpdateProfileRequest(
                    Name: trimmedName,
                    Nickname: _user?.Nickname,
                    PhoneNumber: _user?.PhoneNumber,
                    Address: null,
                    ContactEmail: null,
                    ShareContactInfoWithMembers: _user?.ShareContactInfoWithMembers ?? false));
            // With a name set, the chain goes on to a pending invite, the active group or the choice.
            await _appFlowCoordinator.ResolveAndNavigateAsync();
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
