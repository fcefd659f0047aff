using Zentevio.Core.Models;
using Zentevio.Core.Stores;
using Zentevio.Core.ViewModels.Administration;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.TestApp;

namespace Zentevio.Tests.Jobs;

public class AdministrationTests
{
    [Fact]
    public async Task A_moderator_approves_and_rejects_join_requests_and_a_plain_member_sees_none()
    {
        using var app = new TestApp();
        foreach (var (uid, name) in new[] { ("u2", "Bo"), ("u3", "Cai") })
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
        await Until(() => admin.JoinRequests.Count == 0 && session.Members.Count == 2);
        var bo = session.Members.Single(m => m.Uid == "u2");
        Assert.Equal(("Bo", "u2"), (bo.Name, bo.UserId));
        Assert.Null(admin.ErrorMessage);

        using var plain = new TestApp(app);
        await app.Db.Document("groups/g1/joinRequests/u4").SetAsync(new JoinRequest { GroupId = "g1", UserId = "u4", UserName = "Dea" });
        await FunctionsJobTests.OpenGroupAsync(plain, "dan@example.dk", new Member { Name = "Dan" });
        using var notModerator = plain.Get<AdministrationViewModel>();
        Assert.False(notModerator.IsModerator);
        await notModerator.RejectJoinRequestCommand.ExecuteAsync(new JoinRequest { Id = "u4" });
        Assert.Empty(notModerator.JoinRequests);
        Assert.True((await app.Db.Document("groups/g1/joinRequests/u4").GetSnapshotAsync()).Exists);
    }
}
