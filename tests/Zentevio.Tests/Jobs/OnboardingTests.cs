using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Onboarding;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

[Collection(TestApp.Onboarding)]
public class OnboardingTests
{
    public OnboardingTests() => TestApp.ResetOnboarding();

    [Fact]
    public async Task Public_groups_are_browsed_filtered_by_name_and_asked_to_join()
    {
        using var app = new TestApp();
        await app.Db.Document("groups/g1").SetAsync(new Group { Name = "Vejle Padel", IsPublic = true });
        await app.Db.Document("groups/g2").SetAsync(new Group { Name = "Aarhus Roklub", IsPublic = true });
        await app.Db.Document("groups/g3").SetAsync(new Group { Name = "Vejle Venner" });
        var uid = await app.SignUpAsync();
        await app.Db.Document($"users/{uid}").SetAsync(new AppUser { Name = "Anna" });

        var browse = app.Get<BrowsePublicGroupsViewModel>();
        await browse.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(["Aarhus Roklub", "Vejle Padel"], browse.FilteredGroups.Select(g => g.Name));
        browse.SearchText = "vejle";
        await browse.RequestToJoinCommand.ExecuteAsync(Assert.Single(browse.FilteredGroups));

        Assert.Equal("Anmodning sendt til Vejle Padel.", browse.SuccessMessage);
        var request = (await app.Db.Document($"groups/g1/joinRequests/{uid}").GetSnapshotAsync()).ConvertTo<JoinRequest>();
        Assert.Equal(("g1", "Vejle Padel", uid, "Anna"), (request.GroupId, request.GroupName, request.UserId, request.UserName));
    }

    [Fact]
    public async Task A_blank_name_is_refused_with_a_message_and_nothing_is_written()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var profile = app.Get<ProfileCompletionViewModel>();
        profile.Initialize(new AppUser { Uid = uid });
        profile.Name = "  ";
        await profile.SaveCommand.ExecuteAsync(null);
        var group = app.Get<CreateGroupViewModel>();
        await group.CreateCommand.ExecuteAsync(null);
        var team = app.Get<CreateFirstTeamViewModel>();
        team.Initialize(new Group { Id = "g1" });
        team.Name = " ";
        await team.CreateCommand.ExecuteAsync(null);

        Assert.Equal(
            new[] { "Skriv dit navn.", "Giv gruppen et navn.", "Giv holdet et navn." },
            new[] { profile.ErrorMessage, group.ErrorMessage, team.ErrorMessage });
        Assert.False((await app.Db.Document($"users/{uid}").GetSnapshotAsync()).Exists);
        Assert.Empty((await app.Db.Collection("groups").GetSnapshotAsync()).Documents);
        Assert.Empty((await app.Db.Collection("groups/g1/teams").GetSnapshotAsync()).Documents);
        Assert.Empty(app.Navigation.Visits);
    }
}
