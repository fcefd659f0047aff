using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;

namespace Zentevio.Core.ViewModels.Onboarding;

/// <summary>
/// Join with an invite code: preview the group behind it, then join. The backend adds the membership and
/// makes the group the active one, so the coordinator then opens it.
/// </summary>
public partial class JoinGroupViewModel : ObservableObject
{
    private readonly IFunctionsService _functions;
    private readonly IFirestoreService _firestore;
    private readonly IAuthService _authService;
    private readonly IOnboardingLocalState _onboardingState;
    private readonly IAppFlowCoordinator _appFlowCoordinator;

    public JoinGroupViewModel(
        IFunctionsService functions,
        IFirestoreService firestore,
        IAuthService authService,
        IOnboardingLocalState onboardingState,
        IAppFlowCoordinator appFlowCoordinator)
    {
        _functions = functions;
        _firestore = firestore;
        _authService = authService;
        _onboardingState = onboardingState;
        _appFlowCoordinator = appFlowCoordinator;
    }

    [ObservableProperty]
    private string _inviteCode = string.Empty;

    [ObservableProperty]
    private PreviewGroupInviteGroup? _previewGroup;

    [ObservableProperty]
    private string? _successMessage;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// The coordinator hands over a pending invite's code; the choice page hands over none.
    /// </summary>
    public void Initialize(string? inviteCode)
    {
        InviteCode = inviteCode ?? string.Empty;
        PreviewGroup = null;
        SuccessMessage = null;
        ErrorMessage = null;
    }

    // Join acts on the code in the box, so a preview of another code must not stay shown.
    partial void OnInviteCodeChanged(string value) => PreviewGroup = null;

    /// <summary>Codes are stored upper-case, as a captured invite is.</summary>
    private string NormalizedCode => InviteCode.Trim().ToUpperInvariant();

    [RelayCommand]
    private async Task FindGroupAsync()
    {
        if (IsBusy)
        {
            return;
        }

        if (NormalizedCode.Length == 0)
        {
            ErrorMessage = "Skriv en invitationskode.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        SuccessMessage = null;
        try
        {
            var response = await _functions.CallAsync<PreviewGroupInviteRequest, PreviewGroupInviteResponse>(
                "previewGroupInvite", new PreviewGroupInviteRequest(NormalizedCode));
            PreviewGroup = response.Group;
        }
        catch (Exception ex)
        {
            PreviewGroup = null;
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task JoinAsync()
    {
        var group = PreviewGroup;
        var uid = _authService.CurrentUser?.Uid;
        if (IsBusy || group == null || uid == null)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // The member document carries the name and picture of the profile.
            var user = await _firestore.GetDocumentAsync<AppUser>($"users/{uid}");
            await _functions.CallAsync<JoinGroupWithInviteCodeRequest, JoinGroupWithInviteCodeResponse>(
                "joinGroupWithInviteCode",
                new JoinGroupWithInviteCodeRequest(NormalizedCode, user?.Name ?? string.Empty, user?.AvatarUrl ?? string.Empty));

            // Left pending, the invite would bring the coordinator back here on every start.
            _onboardingState.ClearPendingInvite();
            SuccessMessage = $"Du er nu medlem af {group.Name}.";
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
