/*
 * Exercises the member list view model over a seeded group: filtering, admin edits, moderator
 * moves and removals, and guardians managing children. Each test seeds member documents straight
 * into the database, opens group g1 as the signed-in user through the shared helper, then runs
 * commands and reads the stored documents back. A second TestApp built from the first acts as
 * another user on the same data, as the later reads through the first app's Db show.
 */
using Google.Cloud.Firestore;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Members;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.TestApp;

namespace Zentevio.Tests.Jobs;

public class MembersTests
{
    /// <summary>Bo the leader on t1, Cai on t2 and Cai's child Dina, then the signed-in user (given) opens the group.</summary>
    private static async Task<MembersViewModel> OpenMembersAsync(TestApp app, string email, Member me)
    {
        // The three seeds cover different filters: one with a leader title and a plain TeamId, one
        // whose team t2 is set only through TeamMemberships, and a child marked by DependentId
        // that lists the second member as guardian.
        await app.Db.Document("groups/g1/members/bo").SetAsync(new Member { Name = "Bo", UserId = "bo", Title = "leader", TeamId = "t1" });
        await app.Db.Document("groups/g1/members/cai").SetAsync(new Member { Name = "Cai", UserId = "cai", TeamMemberships = [new() { TeamId = "t2" }] });
        await app.Db.Document("groups/g1/members/d1").SetAsync(new Member { Name = "Dina", DependentId = "d1", GuardianUserIds = ["cai"] });
        // Opening the group adds the caller as a fourth member, which is why the wait below asks
        // for at least four entries.
        await FunctionsJobTests.OpenGroupAsync(app, email, me);
        var members = app.Get<MembersViewModel>();
        await Until(() => members.FilteredMembers.Count >= 4);
        return members;
    }

    /// <summary>
    /// Reads a member document back and returns null when it does not exist, so assertions check
    /// what the commands wrote rather than the view model's copy.
    /// </summary>
    private static async Task<Member?> StoredAsync(TestApp app, string uid) =>
        (await app.Db.Document($"groups/g1/members/{uid}").GetSnapshotAsync()) is { Exists: true } s ? s.ConvertTo<Member>() : null;

    [Fact]
    public async Task The_list_is_filtered_by_search_text_role_and_team()
    {
        using var app = new TestApp();
        var members = await OpenMembersAsync(app, "anna@example.dk", new Member { Name = "Anna", IsAdmin = true });
        string Names() => string.Join(",", members.FilteredMembers.Select(m => m.Name));

        Assert.Equal("Anna,Bo,Cai,Dina", Names());
        // Search text is trimmed and matched without regard to case: " bo " keeps just the member
        // named Bo.
        members.SearchText = " bo ";
        Assert.Equal("Bo", Names());
        members.SearchText = "";
        // The admin caller also counts as a moderator, as does the member with the leader title;
        // the guardian filter finds the member named in a child's GuardianUserIds, and the child
        // filter finds the member with a DependentId.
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
        // The member expected here has t2 only in TeamMemberships, so the team filter has to look
        // at memberships and not just TeamId.
        members.TeamFilter = "t2";
        Assert.Equal("Cai", Names());
    }

    [Fact]
    public async Task An_admin_sets_a_title_and_toggles_admin()
    {
        using var app = new TestApp();
        var members = await OpenMembersAsync(app, "anna@example.dk", new Member { Name = "Anna", IsAdmin = true });
        Assert.True(members.CanAdminister);
        members.SelectedMember = members.FilteredMembers.Single(m => m.Name == "Cai");

        await members.SetTitleCommand.ExecuteAsync("treasurer");
        Assert.Equal("treasurer", (await StoredAsync(app, "cai"))!.Title);
        // Calling with null clears the title set just above, and the toggle turns the admin flag
        // from false to true, giving (null, true).
        await members.SetTitleCommand.ExecuteAsync(null);
        await members.ToggleAdminCommand.ExecuteAsync(null);
        var cai = (await StoredAsync(app, "cai"))!;
        Assert.Equal((null, true), (cai.Title, cai.IsAdmin));
    }

    [Fact]
    public async Task A_moderator_moves_and_removes_members_one_or_several_and_a_plain_member_cannot()
    {
        using var app = new TestApp();
        // Here the caller has neither the admin flag nor a title, so the four commands below must
        // leave the stored members as they were: t1 stays, and no TeamId appears.
        var members = await OpenMembersAsync(app, "anna@example.dk", new Member { Name = "Anna" });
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
        // Opening the group adds this user too, so the list reaches five: the four members from
        // before plus the leader.
        await FunctionsJobTests.OpenGroupAsync(leader, "lea@example.dk", new Member { Name = "Lea", Title = "leader" });
        var moderated = leader.Get<MembersViewModel>();
        await Until(() => moderated.FilteredMembers.Count == 5);
        Assert.Equal((true, false), (moderated.CanManage, moderated.CanAdminister));
        moderated.SelectedMember = moderated.FilteredMembers.Single(m => m.Name == "Cai");
        // The leader may set a team but not a title, so after both commands the stored member has
        // team t1 and still no title.
        await moderated.SetTeamCommand.ExecuteAsync("t1");
        await moderated.SetTitleCommand.ExecuteAsync("treasurer");
        var cai = (await StoredAsync(app, "cai"))!;
        Assert.Equal(("t1", null), (cai.TeamId, cai.Title));
        // Removing the selected member also clears the selection.
        await moderated.RemoveMemberCommand.ExecuteAsync(null);
        Assert.Null(moderated.SelectedMember);

        // The bulk move writes t2 to both selected documents, the child's included; the first
        // app's current uid names the caller's member document.
        moderated.SelectedMembers = moderated.FilteredMembers.Where(m => m.Name is "Anna" or "Dina").ToList();
        await moderated.SetTeamForSelectionCommand.ExecuteAsync("t2");
        Assert.Equal(["t2", "t2"], new[] { (await StoredAsync(app, app.Auth.CurrentUser!.Uid))!.TeamId, (await StoredAsync(app, "d1"))!.TeamId });
        // Removing the selection empties it, and once the list updates, two remain: the seeded
        // leader and the moderator.
        await moderated.RemoveSelectionFromGroupCommand.ExecuteAsync(null);
        Assert.Empty(moderated.SelectedMembers);
        await Until(() => moderated.FilteredMembers.Count == 2);
        Assert.Equal(["bo", leader.Auth.CurrentUser!.Uid], moderated.FilteredMembers.Select(m => m.Uid));
        Assert.Null(moderated.ErrorMessage);
    }

    [Fact]
    public async Task A_guardian_adds_a_new_child_enrols_an_existing_one_sees_its_guardians_and_removes_one()
    {
        using var app = await TestApp.WithBackendAsync();
        await app.Db.Document("groups/g1/members/cai").SetAsync(new Member { Name = "Cai", UserId = "cai" });
        var anna = await FunctionsJobTests.OpenGroupAsync(app, "anna@example.dk", new Member { Name = "Anna" });
        // Ella, Anna's and Cai's child, is in another group already.
        await app.Db.Document("dependents/ella").SetAsync(new Dependent { Name = "Ella", GuardianUserIds = [anna, "cai"] });
        await app.Db.Document("groups/g2").SetAsync(new Group { Name = "Svømning" });
        await app.Db.Document("groups/g2/members/ella").SetAsync(new Member { Name = "Ella", DependentId = "ella", GuardianUserIds = [anna, "cai"] });
        var members = app.Get<MembersViewModel>();

        // The name is trimmed and the birth date stored, and the signed-in user becomes the sole
        // guardian of the new child.
        await members.AddDependentCommand.ExecuteAsync(new NewDependentInput(" Dina ", new DateTimeOffset(2018, 5, 1, 0, 0, 0, TimeSpan.Zero)));
        // Two dependents come back: the child just added and the seeded dependent that lists this
        // user as a guardian.
        var mine = await members.MyDependentsAsync();
        var dina = mine.Single(d => d.Name == "Dina");
        Assert.Equal((2, new DateTime(2018, 5, 1)), (mine.Count, dina.BirthDate!.Value.ToDateTime()));
        Assert.Equal([anna], dina.GuardianUserIds);
        // Enrolling the existing dependent puts it in g1, so the child filter then shows two
        // entries, with the enrolled one second.
        await members.EnrollExistingDependentCommand.ExecuteAsync(mine.Single(d => d.Name == "Ella"));
        Assert.Null(members.ErrorMessage);
        members.RoleFilter = MemberRoleFilter.Children;
        await Until(() => members.FilteredMembers.Count == 2);
        var ella = members.FilteredMembers[1];
        // Guardian uids are turned into names from the group's members, giving the caller and the
        // seeded member in list order.
        Assert.Equal(["Anna", "Cai"], members.GuardianDisplayNames(ella).Select(g => g.DisplayName));

        // Removing one guardian is checked in three places: the entry in this group, the
        // membership in g2 and the user's own dependents, each left with just the caller.
        await members.RemoveGuardianCommand.ExecuteAsync(new RemoveGuardianInput(ella.DependentId!, "cai"));
        Assert.Null(members.ErrorMessage);
        await Until(() => members.FilteredMembers[1].GuardianUserIds!.Count == 1);
        Assert.Equal([anna], (await app.Db.Document("groups/g2/members/ella").GetSnapshotAsync()).ConvertTo<Member>().GuardianUserIds!);
        Assert.Equal([anna], (await members.MyDependentsAsync()).Single(d => d.Id == "ella").GuardianUserIds);
    }
}
