using Google.Cloud.Firestore;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Members;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.TestApp;

namespace Zentevio.Tests.Jobs;

public class MembersTests
{
    /// <summary>Anna (the signed-in user, given), Bo the leader on t1, Cai on t2 and Cai's child Dina.</summary>
    private static async Task<MembersViewModel> OpenMembersAsync(TestApp app, Member me)
    {
        await app.AddMemberAsync("bo", new Member { Name = "Bo", Title = "leader", TeamId = "t1" });
        await app.AddMemberAsync("cai", new Member { Name = "Cai", TeamMemberships = [new() { TeamId = "t2" }] });
        await app.AddMemberAsync("d1", new Member { Name = "Dina", DependentId = "d1", GuardianUserIds = ["cai"] });
        await app.OpenGroupAsync(me, memberCount: 4);
        return app.Get<MembersViewModel>();
    }

    private static async Task<Member?> StoredAsync(TestApp app, string uid) =>
        (await app.Db.Document($"groups/g1/members/{uid}").GetSnapshotAsync()) is { Exists: true } s ? s.ConvertTo<Member>() : null;

    [Fact]
    public async Task The_list_is_filtered_by_search_text_role_and_team()
    {
        using var app = new TestApp();
        await app.SignUpAsync();
        var members = await OpenMembersAsync(app, new Member { Name = "Anna", IsAdmin = true });
        string Names() => string.Join(",", members.FilteredMembers.Select(m => m.Name));

        Assert.Equal("Anna,Bo,Cai,Dina", Names());
        members.SearchText = " bo ";
        Assert.Equal("Bo", Names());
        members.SearchText = "";
        var expected = new Dictionary<MemberRoleFilter, string>
        {
            [MemberRoleFilter.Admins] = "Anna",
            [MemberRoleFilter.Moderators] = "Anna,Bo",
            [MemberRoleFilter.Guardians] = "Cai",
            [MemberRoleFilter.Children] = "Dina",
        };
        foreach (var (filter, names) in expected)
        {
            members.RoleFilter = filter;
            Assert.Equal(names, Names());
        }
        members.RoleFilter = MemberRoleFilter.All;
        members.TeamFilter = "t2";
        Assert.Equal("Cai", Names());
    }

    [Fact]
    public async Task An_admin_sets_a_title_and_toggles_admin()
    {
        using var app = new TestApp();
        await app.SignUpAsync();
        var members = await OpenMembersAsync(app, new Member { Name = "Anna", IsAdmin = true });
        Assert.True(members.CanAdminister);
        members.SelectedMember = members.FilteredMembers.Single(m => m.Name == "Cai");

        await members.SetTitleCommand.ExecuteAsync("treasurer");
        Assert.Equal("treasurer", (await StoredAsync(app, "cai"))!.Title);
        await members.SetTitleCommand.ExecuteAsync(null);
        await members.ToggleAdminCommand.ExecuteAsync(null);
        var cai = (await StoredAsync(app, "cai"))!;
        Assert.Equal((null, true), (cai.Title, cai.IsAdmin));
    }

    [Fact]
    public async Task A_moderator_moves_and_removes_members_one_or_several_and_a_plain_member_cannot()
    {
        using var app = new TestApp();
        await app.SignUpAsync();
        var members = await OpenMembersAsync(app, new Member { Name = "Anna" });
        members.SelectedMember = members.FilteredMembers.Single(m => m.Name == "Bo");
        members.SelectedMembers = members.FilteredMembers.Where(m => m.Name is "Bo" or "Cai").ToList();
        await members.SetTeamCommand.ExecuteAsync(null);
        await members.SetTeamForSelectionCommand.ExecuteAsync("t2");
        await members.RemoveMemberCommand.ExecuteAsync(null);
        await members.RemoveSelectionFromGroupCommand.ExecuteAsync(null);
        Assert.Equal("t1", (await StoredAsync(app, "bo"))!.TeamId);
        Assert.Null((await StoredAsync(app, "cai"))!.TeamId);

        // Lea, a leader, moderates.
        using var leader = new TestApp(app);
        await leader.SignUpAsync("lea@example.dk");
        await leader.OpenGroupAsync(new Member { Name = "Lea", Title = "leader" }, memberCount: 5);
        var moderated = leader.Get<MembersViewModel>();
        Assert.Equal((true, false), (moderated.CanManage, moderated.CanAdminister));
        moderated.SelectedMember = moderated.FilteredMembers.Single(m => m.Name == "Cai");
        await moderated.SetTeamCommand.ExecuteAsync("t1");
        await moderated.SetTitleCommand.ExecuteAsync("treasurer");
        var cai = (await StoredAsync(app, "cai"))!;
        Assert.Equal(("t1", null), (cai.TeamId, cai.Title));
        await moderated.RemoveMemberCommand.ExecuteAsync(null);
        Assert.Null(moderated.SelectedMember);

        moderated.SelectedMembers = moderated.FilteredMembers.Where(m => m.Name is "Anna" or "Dina").ToList();
        await moderated.SetTeamForSelectionCommand.ExecuteAsync("t2");
        Assert.Equal(["t2", "t2"], new[] { (await StoredAsync(app, app.Auth.CurrentUser!.Uid))!.TeamId, (await StoredAsync(app, "d1"))!.TeamId });
        await moderated.RemoveSelectionFromGroupCommand.ExecuteAsync(null);
        Assert.Empty(moderated.SelectedMembers);
        await Until(() => moderated.FilteredMembers.Count == 2);
        Assert.Equal(["bo", leader.Auth.CurrentUser!.Uid], moderated.FilteredMembers.Select(m => m.Uid));
        Assert.Null(moderated.ErrorMessage);
    }
}
