/*
 * Checks where IAppFlowCoordinator.ResolveAndNavigateAsync sends the user, judged by the recorded
 * navigation visits. Signed out, the welcome flag and a pending invite decide between Welcome and
 * Login; signed in, the user document, a pending invite and the active group decide between
 * profile completion, joining, the shell and the onboarding choice.
 */
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

[Collection(TestApp.Onboarding)]
public class AppFlowTests
{
    public AppFlowTests() => TestApp.ResetOnboarding();

    [Fact]
    public async Task Signed_out_user_sees_welcome_first_and_login_once_welcomed_or_invited()
    {
        using var app = new TestApp();
        var flow = app.Get<IAppFlowCoordinator>();
        var onboarding = app.Get<IOnboardingLocalState>();
        await flow.ResolveAndNavigateAsync();
        onboarding.CapturePendingInvite("ab12");
        await flow.ResolveAndNavigateAsync();
        onboarding.ClearPendingInvite();
        onboarding.MarkWelcomeSeen();
        await flow.ResolveAndNavigateAsync();
        // Trace: no flags gives Welcome; a pending invite skips it to Login; with the invite
        // cleared, the seen welcome flag still gives Login.
        Assert.Equal([Routes.Welcome, Routes.Login, Routes.Login], app.Navigation.Visits.Select(v => v.Route));
    }

    [Fact]
    public async Task Signed_in_user_is_routed_by_profile_invite_and_active_group()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var flow = app.Get<IAppFlowCoordinator>();
        var onboarding = app.Get<IOnboardingLocalState>();
        var user = app.Db.Document($"users/{uid}");

        await flow.ResolveAndNavigateAsync();
        Assert.Equal(uid, Assert.IsType<AppUser>(app.Navigation.Last.Parameter).Uid);
        // A name of only whitespace still counts as incomplete and routes to profile completion
        // again.
        await user.SetAsync(new AppUser { Name = " " });
        await flow.ResolveAndNavigateAsync();

        await user.SetAsync(new AppUser { Name = "Anna", ActiveGroupId = "g1" });
        onboarding.CapturePendingInvite("ab12");
        await flow.ResolveAndNavigateAsync();
        // With a complete profile the pending invite wins over the active group, and its code
        // arrives uppercased.
        Assert.Equal("AB12", app.Navigation.Last.Parameter);
        onboarding.ClearPendingInvite();

        await app.Db.Document("groups/g1").SetAsync(new Group { Name = "FC Test" });
        await flow.ResolveAndNavigateAsync();
        Assert.Equal("g1", Assert.IsType<Group>(app.Navigation.Last.Parameter).Id);

        // The group is gone: the stale activeGroupId is cleared on the way to the choice page.
        await app.Db.Document("groups/g1").DeleteAsync();
        await flow.ResolveAndNavigateAsync();
        Assert.False((await user.GetSnapshotAsync()).ContainsField("activeGroupId"));
        // The field is already gone, so this resolve also lands on the onboarding choice.
        await flow.ResolveAndNavigateAsync();

        Assert.Equal(
            [Routes.ProfileCompletion, Routes.ProfileCompletion, Routes.JoinGroup, Routes.Shell, Routes.OnboardingChoice, Routes.OnboardingChoice],
            app.Navigation.Visits.Select(v => v.Route));
    }
}
