/*
 * Drives the moderation of join requests end to end: a coach of team t1 approves one request and
 * rejects another, the approved requester's next start lands in the club, and a member with no
 * role neither sees requests nor can remove one. Approving turns a request into a group member
 * carrying the requester's uid and name.
 */
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;
using Zentevio.Core.Stores;
using Zentevio.Core.ViewModels.Administration;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.TestApp;

namespace Zentevio.Tests.Jobs;

/// <summary>
/// Shares the Onboarding collection, so xUnit runs these tests one after another with the other
/// tests in it; the constructor resets that state for each test, since xUnit creates a new instance
/// per test.
/// </summary>
[Collection(Onboarding)]
public class AdministrationTests
{
    public AdministrationTests() => ResetOnboarding();

    [Fact]
    public async Task A_moderator_approves_and_rejects_join_requests_and_a_plain_member_sees_none()
    {
        using var app = new TestApp();
        using var requester = new TestApp(app);
        var boUid = await requester.SignUpAsync("bo@example.dk");
        await app.Db.Document($"users/{boUid}").SetAsync(new AppUser { Name = "Bo" });
        // Bo has an account and a user document; Cai's uid u3 has neither.
        foreach (var (uid, name) in new[] { (boUid, "Bo"), ("u3", "Cai") })
        {
            await app.Db.Document($"groups/g1/joinRequests/{uid}").SetAsync(new JoinRequest { GroupId = "g1", UserId = uid, UserName = name });
        }
        // A coach moderates a team, which is enough here.
        await FunctionsJobTests.OpenGroupAsync(app, "anna@example.dk", new Member { Name = "Anna", TeamMemberships = [new() { TeamId = "t1", Role = TeamRole.coach }] });
        var session = app.Get<GroupSessionStore>();
        using var admin = app.Get<AdministrationViewModel>();
        await Until(() => admin.JoinRequests.Count == 2);
        Assert.True(admin.IsModerator);

        await admin.ApproveJoinRequestCommand.ExecuteAsync(admin.JoinRequests.Single(r => r.UserName == "Bo"));
        await admin.RejectJoinRequestCommand.ExecuteAsync(admin.JoinRequests.Single(r => r.UserName == "Cai"));
        // Two members means Anna plus Bo: the approval added Bo, while the rejection removed Cai's
        // request without adding a member.
        await Until(() => admin.JoinRequests.Count == 0 && session.Members.Count == 2);
        var bo = session.Members.Single(m => m.Uid == boUid);
        Assert.Equal(("Bo", boUid), (bo.Name, bo.UserId));
        Assert.Null(admin.ErrorMessage);

        // The requester's next start opens the club.
        await requester.Get<IAppFlowCoordinator>().ResolveAndNavigateAsync();
        Assert.Equal((Routes.Shell, "g1"), (requester.Navigation.Last.Route, Assert.IsType<Group>(requester.Navigation.Last.Parameter).Id));

        using var plain = new TestApp(app);
        await app.Db.Document("groups/g1/joinRequests/u4").SetAsync(new JoinRequest { GroupId = "g1", UserId = "u4", UserName = "Dea" });
        await FunctionsJobTests.OpenGroupAsync(plain, "dan@example.dk", new Member { Name = "Dan" });
        using var notModerator = plain.Get<AdministrationViewModel>();
        Assert.False(notModerator.IsModerator);
        // The plain member's reject does nothing: the list stays empty and the u4 document is
        // still there.
        await notModerator.RejectJoinRequestCommand.ExecuteAsync(new JoinRequest { Id = "u4" });
        Assert.Empty(notModerator.JoinRequests);
        Assert.True((await app.Db.Document("groups/g1/joinRequests/u4").GetSnapshotAsync()).Exists);
    }
}
