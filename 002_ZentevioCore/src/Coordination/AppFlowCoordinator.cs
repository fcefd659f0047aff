namespace Zentevio.Core.Coordination;

using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;
using Zentevio.Core.Stores;

/// <summary>
/// Single decision tree that picks the first screen the user should see.
/// The user profile and active group are read from Firestore. If a Firestore
/// read fails, we just don't navigate — the user stays on whatever screen
/// they're on.
/// </summary>
public sealed class AppFlowCoordinator : IAppFlowCoordinator
{
    private IAuthService _authService;
    private IFirestoreService _firestore;
    private IOnboardingLocalState _onboardingState;
    private INavigationService _navigation;
    private GroupSessionStore _groupSession;

    public AppFlowCoordinator(
        IAuthService authService,
        IFirestoreService firestore,
        IOnboardingLocalState onboardingState,
        INavigationService navigation,
        GroupSessionStore groupSession)
    {
        _authService = authService;
        _firestore = firestore;
        _onboardingState = onboardingState;
        _navigation = navigation;
        _groupSession = groupSession;
    }

    /// <summary>
    /// Order matters: the profile check comes before the invite check, so a pending invite waits
    /// until a name is set.
    /// </summary>
    public async Task ResolveAndNavigateAsync()
    {
        if (!_authService.IsSignedIn)
        {
            NavigateSignedOut();
            return;
        }

        var uid = _authService.CurrentUser.Uid;
        // A missing user document is treated as a new user rather than an error, so it falls into
        // ProfileCompletion.
        var user = await _firestore.GetDocumentAsync<AppUser>($"users/{uid}");

        if (user == null)
        {
            user = new AppUser();
            user.Uid = uid;
            // Missing auth email becomes empty rather than null.
            user.Email = _authService.CurrentUser.Email ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(user.Name))
        {
            _navigation.NavigateTo("ProfileCompletion", user);
            return;
        }

        var pendingCode = _onboardingState.PendingInviteCode;
        if (pendingCode != null)
        {
            _navigation.NavigateTo("JoinGroup", pendingCode);
            return;
        }

        var activeGroupId = user.ActiveGroupId;
        if (activeGroupId != null)
        {
            // A failed read throws out of this method, so no navigation happens.
            var group = await _firestore.GetDocumentAsync<Group>($"groups/{activeGroupId}");
            if (group != null)
            {
                _navigation.NavigateTo("Shell", group);
                return;
            }

            // Group is gone — clear stale activeGroupId so a later tree pass doesn't retry.
            try
            {
                // Deleting the field rather than setting it to null means the next pass reads it
                // as absent.
                await _firestore.UpdateAsync($"users/{uid}", new Dictionary<string, object>
                {
                    ["activeGroupId"] = FieldValue.Delete,
                });
            }
            catch
            {
                // Best effort; tree shouldn't fail just because we couldn't tidy up.
            }
        }

        // Reached both when there is no active group and when the active group was deleted.
        _navigation.NavigateTo("OnboardingChoice", null);
    }

    private void NavigateSignedOut()
    {
        // Clears the previous user's group session before showing any signed-out screen.
        _groupSession.Dispose();

        // A pending invite skips Welcome so the invite is not lost behind it.
        if (_onboardingState.PendingInviteCode != null)
        {
            _navigation.NavigateTo("Login", null);
        }
        else
        {
            _navigation.NavigateTo(_onboardingState.HasSeenWelcome ? "Login" : "Welcome", null);
        }
    }
}
