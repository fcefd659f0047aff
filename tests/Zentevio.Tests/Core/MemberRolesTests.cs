/*
 * Checks how a Member's admin flag, club title and team memberships become moderator and finance
 * rights. It also checks how GroupPermissions picks the current user's member from a list and
 * passes those rights on, granting nothing when no member matches.
 */
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using static Zentevio.Tests.Core.Fixtures;

namespace Zentevio.Tests.Core;

public class MemberRolesTests
{
    /// <summary>
    /// Club-wide roles reach every team. Admin gives both rights, the leader title gives moderation
    /// only, the treasurer title gives finance only, and other titles such as coach give neither.
    /// </summary>
    [Theory]
    [InlineData(true, null, true, true)]
    [InlineData(false, "leader", true, false)]
    [InlineData(false, "treasurer", false, true)]
    [InlineData(false, "coach", false, false)]
    [InlineData(false, null, false, false)]
    public void Club_roles_follow_admin_flag_and_title(bool admin, string? title, bool moderator, bool financeManager)
    {
        var member = Member(admin: admin, title: title);
        Assert.Equal(moderator, member.IsModerator);
        Assert.Equal(moderator, member.IsModeratorOnTeam("t1"));
        Assert.Equal(moderator, member.IsModeratorOnAnyTeam);
        Assert.Equal(financeManager, member.IsFinanceManager);
        Assert.Equal(financeManager, member.IsFinanceManagerOnTeam("t1"));
    }

    /// <summary>
    /// Coach and team leader moderate, and treasurer manages finance, but only on t1 itself. None
    /// of these roles lifts the club-wide IsModerator or IsFinanceManager.
    /// </summary>
    [Theory]
    [InlineData(TeamRole.coach, true, false)]
    [InlineData(TeamRole.teamLeader, true, false)]
    [InlineData(TeamRole.treasurer, false, true)]
    [InlineData(TeamRole.member, false, false)]
    public void Team_roles_apply_on_their_own_team_only(TeamRole role, bool moderator, bool financeManager)
    {
        var member = Member(teams: ("t1", role));
        Assert.False(member.IsModerator);
        Assert.False(member.IsFinanceManager);
        Assert.Equal(moderator, member.IsModeratorOnTeam("t1"));
        Assert.Equal(moderator, member.IsModeratorOnAnyTeam);
        Assert.Equal(financeManager, member.IsFinanceManagerOnTeam("t1"));
        Assert.False(member.IsModeratorOnTeam("t2"));
        Assert.False(member.IsFinanceManagerOnTeam("t2"));
    }

    /// <summary>
    /// t1 appears twice in the memberships but once in the result, so duplicates collapse. The
    /// legacy TeamId joins only when it is set and not empty, and the order is not checked.
    /// </summary>
    [Theory]
    [InlineData("t1", new[] { "t1", "t2" })]
    [InlineData("t3", new[] { "t1", "t2", "t3" })]
    [InlineData("", new[] { "t1", "t2" })]
    [InlineData(null, new[] { "t1", "t2" })]
    public void All_team_ids_join_memberships_and_the_legacy_team(string? legacyTeamId, string[] expected)
    {
        var member = Member(teamId: legacyTeamId, teams: [("t1", TeamRole.member), ("t2", TeamRole.coach), ("t1", TeamRole.coach)]);
        Assert.Equal(expected.Order(), member.AllTeamIds.Order());
    }

    /// <summary>
    /// The admin flag alone yields rights on t9, a team the admin has no membership on.
    /// </summary>
    [Fact]
    public void Permissions_read_the_roles_of_the_current_users_member()
    {
        Member[] members = [Member("u1"), Member("u2", admin: true, teams: ("t1", TeamRole.treasurer))];

        var admin = GroupPermissions.For(members, "u2");
        Assert.Same(members[1], admin.CurrentMember);
        Assert.True(admin.IsAdmin && admin.IsModerator && admin.IsFinanceManager && admin.IsModeratorOnTeam("t9") && admin.IsFinanceManagerOnTeam("t9"));

        var plain = GroupPermissions.For(members, "u1");
        Assert.Same(members[0], plain.CurrentMember);
        Assert.False(plain.IsAdmin || plain.IsModerator || plain.IsModeratorOnAnyTeam || plain.IsFinanceManager);
    }

    /// <summary>
    /// The list holds an admin, yet a null or unmatched uid leaves CurrentMember null and every
    /// right false.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("stranger")]
    public void Permissions_without_a_matching_member_grant_nothing(string? uid)
    {
        var permissions = GroupPermissions.For([Member("u1", admin: true)], uid);
        Assert.Null(permissions.CurrentMember);
        Assert.False(permissions.IsAdmin || permissions.IsModerator || permissions.IsModeratorOnAnyTeam || permissions.IsFinanceManager
            || permissions.IsModeratorOnTeam("t1") || permissions.IsFinanceManagerOnTeam("t1"));
    }
}
