/*
 * Covers the teams view model. A non-admin sees teams sorted by name, with head counts taken from
 * both team memberships and the single TeamId field. An admin creates, renames and deletes a team,
 * after which members and activities no longer refer to it.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Teams;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

public class TeamsTests
{
    /// <summary>
    /// Builds one coach membership for each given team id, in order.
    /// </summary>
    private static List<TeamMembership> On(params string[] teamIds) =>
        teamIds.Select(t => new TeamMembership { TeamId = t, Role = TeamRole.coach }).ToList();

    [Fact]
    public async Task Teams_are_listed_by_name_with_head_counts_from_memberships_and_the_legacy_team()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Bo", TeamMemberships = On("u14") });
        await app.Seed("teams/u14", new Team { Name = "U14" });
        await app.Seed("teams/old", new Team { Name = "oldboys" });
        await app.Seed("members/m2", new Member { Name = "Cecilie", TeamId = "u14", TeamMemberships = On("u14", "old") });
        await app.Seed("members/m3", new Member { Name = "Dan", TeamId = "old" });
        var teams = app.Get<TeamsViewModel>();
        await TestApp.Until(() => session.Teams.Count == 2 && session.Members.Count == 3);
        // U14 counts Bo and Cecilie, whose TeamId and membership both name u14 yet count once;
        // oldboys counts Cecilie by membership and Dan by TeamId alone. Lowercase oldboys sorting
        // first shows the sort is not by code point, which would put U14 first.
        Assert.Equal([("oldboys", 2), ("U14", 2)], teams.SortedTeams.Select(t => (t.Name, teams.MemberCount(t.Id))));
        Assert.False(teams.IsAdmin);
    }

    [Fact]
    public async Task An_admin_creates_renames_and_deletes_a_team_and_members_and_activities_let_go_of_it()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Anna", IsAdmin = true });
        var teams = app.Get<TeamsViewModel>();
        // The name is sent padded and is stored trimmed, under group g1.
        await teams.CreateTeamCommand.ExecuteAsync(" U12 ");
        await TestApp.Until(() => session.Teams.Count == 1);
        // Rename and delete take no team argument, so the team they act on is set as SelectedTeam
        // here.
        var team = teams.SelectedTeam = session.Teams[0];
        Assert.Equal(("U12", "g1"), (team.Name, team.GroupId));
        await teams.RenameTeamCommand.ExecuteAsync("U13");
        await TestApp.Until(() => session.Teams.Single().Name == "U13");

        await app.Seed("teams/keep", new Team { Name = "U15" });
        await app.Seed("members/legacy", new Member { Name = "Bo", TeamId = team.Id });
        await app.Seed("members/both", new Member { Name = "Cecilie", TeamId = "keep", TeamMemberships = On(team.Id, "keep") });
        await app.Seed("activities/a1", new Activity { Title = "Træning", TeamId = team.Id });
        // The team now has two members, Bo by TeamId and Cecilie by membership, and one activity.
        await TestApp.Until(() => teams.MemberCount(team.Id) == 2 && session.Activities.Count == 1);
        await teams.DeleteTeamCommand.ExecuteAsync(null);
        // Only the seeded keep team remains.
        await TestApp.Until(() => session.Teams.Count == 1);

        Assert.Null(teams.ErrorMessage);
        Assert.Null(teams.SelectedTeam);
        // No one counts toward the deleted team any more, and the activity's TeamId is cleared.
        await TestApp.Until(() => teams.MemberCount(team.Id) == 0 && session.Activities.Single().TeamId is null);
        // Cecilie's team ids drop the deleted team and keep only keep, listed once although both
        // her TeamId and a membership name it.
        Assert.Equal(["keep"], session.Members.Single(m => m.Uid == "both").AllTeamIds);
    }
}
