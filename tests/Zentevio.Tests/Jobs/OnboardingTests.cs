/*
 * Walks new users through onboarding: the welcome page, sign-up, profile completion, then creating
 * a group with a first team, joining by invite code or asking to join a public group. The app flow
 * coordinator is called whenever the next route must be worked out. Each page's view model is
 * initialized from the parameter of the last navigation, as the page itself would receive it.
 * Other tests check that blank names are refused without writes, and call the backend functions
 * directly to show that repeated creation and joining do not duplicate.
 */
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;
using Zentevio.Core.ViewModels.Login;
using Zentevio.Core.ViewModels.Onboarding;
using Zentevio.Core.ViewModels.Shell;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

[Collection(TestApp.Onboarding)]
public class OnboardingTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the onboarding local state is reset first;
    /// the shared collection keeps these tests from running alongside the login tests, which reset
    /// the same state.
    /// </summary>
    public OnboardingTests() => TestApp.ResetOnboarding();

    [Fact]
    public async Task New_user_completes_the_profile_creates_a_club_with_a_first_team_and_next_start_opens_it()
    {
        using var app = await TestApp.WithBackendAsync();
        // With no one signed in and the welcome unseen, the coordinator opens the welcome route,
        // the first visit in the history checked below.
        await app.Get<IAppFlowCoordinator>().ResolveAndNavigateAsync();
        app.Get<WelcomeViewModel>().ContinueCommand.Execute(null);
        Assert.True(app.Get<IOnboardingLocalState>().HasSeenWelcome);
        // Resolving again after sign-up sends a user with no profile to profile completion.
        var uid = await app.SignUpAsync();
        await app.Get<IAppFlowCoordinator>().ResolveAndNavigateAsync();
        // The name is given with surrounding spaces and is stored trimmed, as the user document
        // check shows.
        await CompleteProfileAsync(app, " Anna Holm ");
        app.Get<OnboardingChoiceViewModel>().CreateGroupCommand.Execute(null);

        var create = app.Get<CreateGroupViewModel>();
        (create.Name, create.SelectedCategory, create.Subtype) = ("Vejle Padel", GroupCategory.sportsClub, "Padel");
        await create.CreateCommand.ExecuteAsync(null);
        var team = app.Get<CreateFirstTeamViewModel>();
        // Each page takes the group from the last navigation's parameter; IsType fails the test if
        // that parameter is missing or of another type.
        team.Initialize(Assert.IsType<Group>(app.Navigation.Last.Parameter));
        (team.Name, team.AgeGroup, team.SelectedGenderMix) = ("U12 Padel", "U12", TeamGenderMix.mixed);
        await team.CreateCommand.ExecuteAsync(null);
        var ready = app.Get<GroupReadyViewModel>();
        ready.Initialize(Assert.IsType<Group>(app.Navigation.Last.Parameter));
        // Group creation gives a six-character invite code made of capital letters and digits.
        Assert.Matches("^[A-Z0-9]{6}$", ready.Group!.InviteCode);
        ready.ContinueCommand.Execute(null);

        // The full route history fixes the order of the flow, from the welcome page to the shell.
        Assert.Equal(
            [Routes.Welcome, Routes.Login, Routes.ProfileCompletion, Routes.OnboardingChoice, Routes.CreateGroup, Routes.CreateFirstTeam, Routes.GroupReady, Routes.Shell],
            app.Navigation.Visits.Select(v => v.Route));
        var user = (await app.Db.Document($"users/{uid}").GetSnapshotAsync()).ConvertTo<AppUser>();
        Assert.Equal(("Anna Holm", "anna@example.dk"), (user.Name, user.Email));
        // The shell sees the club, its first team and its creator as admin.
        var shell = app.Get<ShellViewModel>();
        shell.Initialize(Assert.IsType<Group>(app.Navigation.Last.Parameter));
        // The role title joins the group's subtype with the creator's admin role; the wait also
        // covers the team list loading.
        await TestApp.Until(() => shell.RoleTitle == "Padel · Admin" && shell.Session.Teams.Count == 1);
        Assert.Equal(("U12 Padel", "U12", TeamGenderMix.mixed), (shell.Session.Teams[0].Name, shell.Session.Teams[0].AgeGroup, shell.Session.Teams[0].GenderMix));

        // A second app built from the first stands for the next start: signing in and resolving
        // the route goes straight to the shell with the created group.
        using var restart = new TestApp(app);
        await restart.Auth.SignInWithEmailPasswordAsync("anna@example.dk", "hemmelig1");
        await restart.Get<IAppFlowCoordinator>().ResolveAndNavigateAsync();
        Assert.Equal((Routes.Shell, ready.Group.Id), (restart.Navigation.Last.Route, (restart.Navigation.Last.Parameter as Group)?.Id));
    }

    [Fact]
    public async Task Second_user_previews_the_invite_code_joins_and_lands_in_the_group()
    {
        using var app = await TestApp.WithBackendAsync();
        await app.Db.Document("groups/g1").SetAsync(new Group { Name = "Vejle Padel", Subtype = "Padel", InviteCode = "VP7K2Q" });
        var uid = await app.SignUpAsync("bo@example.dk");
        await app.Get<IAppFlowCoordinator>().ResolveAndNavigateAsync();
        await CompleteProfileAsync(app, "Bo");
        app.Get<OnboardingChoiceViewModel>().JoinGroupCommand.Execute(null);
        var join = app.Get<JoinGroupViewModel>();
        // The join page takes its starting code, if any, from the last navigation parameter.
        join.Initialize(app.Navigation.Last.Parameter as string);

        // A code that differs in its last character is refused with a message and leaves no
        // preview.
        join.InviteCode = "VP7K2X";
        await join.FindGroupCommand.ExecuteAsync(null);
        Assert.Equal("Invitationskoden er ikke gyldig. Tjek koden og prøv igen.", join.ErrorMessage);
        Assert.Null(join.PreviewGroup);
        // Surrounding spaces and lower case still find g1, so the code is normalized before the
        // lookup.
        join.InviteCode = " vp7k2q ";
        await join.FindGroupCommand.ExecuteAsync(null);
        Assert.Equal(("Vejle Padel", "Padel"), (join.PreviewGroup!.Name, join.PreviewGroup.Subtype));
        await join.JoinCommand.ExecuteAsync(null);

        Assert.Null(join.ErrorMessage);
        Assert.Equal((Routes.Shell, "g1"), (app.Navigation.Last.Route, (app.Navigation.Last.Parameter as Group)?.Id));
        var member = (await app.Db.Document($"groups/g1/members/{uid}").GetSnapshotAsync()).ConvertTo<Member>();
        // The joining user is stored under its own uid as a plain member, not an admin.
        Assert.Equal(("Bo", uid, false), (member.Name, member.UserId, member.IsAdmin));
    }

    [Fact]
    public async Task Invite_captured_before_sign_in_leads_to_join_after_the_profile_and_is_cleared_by_joining()
    {
        using var app = await TestApp.WithBackendAsync();
        await app.Db.Document("groups/g1").SetAsync(new Group { Name = "Vejle Padel", InviteCode = "VP7K2Q" });
        var onboarding = app.Get<IOnboardingLocalState>();
        // The invite is captured in lower case before any account exists; after the profile is
        // saved, the route carries it in upper case, and joining clears it.
        onboarding.CapturePendingInvite("vp7k2q");
        var login = app.Get<LoginViewModel>();
        login.ToggleAuthModeCommand.Execute(null);
        (login.Email, login.Password) = ("bo@example.dk", "hemmelig1");
        await login.SignInWithEmailCommand.ExecuteAsync(null);
        await CompleteProfileAsync(app, "Bo");
        Assert.Equal((Routes.JoinGroup, "VP7K2Q"), (app.Navigation.Last.Route, app.Navigation.Last.Parameter));

        var join = app.Get<JoinGroupViewModel>();
        join.Initialize((string)app.Navigation.Last.Parameter!);
        await join.FindGroupCommand.ExecuteAsync(null);
        await join.JoinCommand.ExecuteAsync(null);
        Assert.Null(onboarding.PendingInviteCode);
        Assert.Equal(Routes.Shell, app.Navigation.Last.Route);
    }

    [Fact]
    public async Task Public_groups_are_browsed_filtered_by_name_and_asked_to_join()
    {
        using var app = new TestApp();
        // g3 is not public, so browsing lists only the two public groups.
        await app.Db.Document("groups/g1").SetAsync(new Group { Name = "Vejle Padel", IsPublic = true });
        await app.Db.Document("groups/g2").SetAsync(new Group { Name = "Aarhus Roklub", IsPublic = true });
        await app.Db.Document("groups/g3").SetAsync(new Group { Name = "Vejle Venner" });
        var uid = await app.SignUpAsync();
        // The user document supplies the name that the join request copies.
        await app.Db.Document($"users/{uid}").SetAsync(new AppUser { Name = "Anna" });

        var browse = app.Get<BrowsePublicGroupsViewModel>();
        await browse.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(["Aarhus Roklub", "Vejle Padel"], browse.FilteredGroups.Select(g => g.Name));
        // The search matches "Vejle Padel" without regard to case and leaves one group;
        // Assert.Single fails if more remain.
        browse.SearchText = "vejle";
        await browse.RequestToJoinCommand.ExecuteAsync(Assert.Single(browse.FilteredGroups));

        Assert.Equal("Anmodning sendt til Vejle Padel.", browse.SuccessMessage);
        // The request is stored under the group's joinRequests keyed by the uid, with the group
        // and user names copied in.
        var request = (await app.Db.Document($"groups/g1/joinRequests/{uid}").GetSnapshotAsync()).ConvertTo<JoinRequest>();
        Assert.Equal(("g1", "Vejle Padel", uid, "Anna"), (request.GroupId, request.GroupName, request.UserId, request.UserName));
    }

    [Fact]
    public async Task A_blank_name_is_refused_with_a_message_and_nothing_is_written()
    {
        // Three pages each get a blank or unset name, and none of them may write anything or
        // navigate.
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var profile = app.Get<ProfileCompletionViewModel>();
        profile.Initialize(new AppUser { Uid = uid });
        profile.Name = "  ";
        await profile.SaveCommand.ExecuteAsync(null);
        var group = app.Get<CreateGroupViewModel>();
        // No name is set on the group page at all before creating.
        await group.CreateCommand.ExecuteAsync(null);
        var team = app.Get<CreateFirstTeamViewModel>();
        team.Initialize(new Group { Id = "g1" });
        team.Name = " ";
        await team.CreateCommand.ExecuteAsync(null);

        Assert.Equal(
            new[] { "Skriv dit navn.", "Giv gruppen et navn.", "Giv holdet et navn." },
            new[] { profile.ErrorMessage, group.ErrorMessage, team.ErrorMessage });
        // No user document, no group and no team were written, and no route was visited.
        Assert.False((await app.Db.Document($"users/{uid}").GetSnapshotAsync()).Exists);
        Assert.Empty((await app.Db.Collection("groups").GetSnapshotAsync()).Documents);
        Assert.Empty((await app.Db.Collection("groups/g1/teams").GetSnapshotAsync()).Documents);
        Assert.Empty(app.Navigation.Visits);
    }

    [Fact]
    public async Task The_same_creation_token_gives_one_group_and_joining_again_keeps_the_one_membership()
    {
        using var app = await TestApp.WithBackendAsync();
        await app.SignUpAsync();
        var functions = app.Get<IFunctionsService>();
        // The same creation token must return the same response on a second createGroup call,
        // while a new token makes a second group, which gives two groups in all.
        var request = new CreateGroupRequest("Vejle Padel", "sportsClub", "Padel", "token-1", [], false);
        var created = await functions.CallAsync<CreateGroupRequest, CreateGroupResponse>("createGroup", request);
        Assert.Equal(created, await functions.CallAsync<CreateGroupRequest, CreateGroupResponse>("createGroup", request));
        await functions.CallAsync<CreateGroupRequest, CreateGroupResponse>("createGroup", request with { CreationToken = "token-2" });
        Assert.Equal(2, (await app.Db.Collection("groups").GetSnapshotAsync()).Count);

        // The creator joining with the code stays the group's one member, and its admin.
        await functions.CallAsync<JoinGroupWithInviteCodeRequest, JoinGroupWithInviteCodeResponse>(
            "joinGroupWithInviteCode", new JoinGroupWithInviteCodeRequest(created.InviteCode, "Anna", ""));
        // Reading every member document lets Assert.Single prove that joining added no second
        // entry.
        var members = await app.Db.Collection($"groups/{created.GroupId}/members").GetSnapshotAsync();
        Assert.True(Assert.Single(members.Documents).ConvertTo<Member>().IsAdmin);
    }

    /// <summary>Gives the signed-in user's name on the page the coordinator opened for it.</summary>
    private static async Task CompleteProfileAsync(TestApp app, string name)
    {
        var profile = app.Get<ProfileCompletionViewModel>();
        // The page expects the AppUser the coordinator passed with the last navigation; IsType
        // fails the test if the previous step went elsewhere.
        profile.Initialize(Assert.IsType<AppUser>(app.Navigation.Last.Parameter));
        profile.Name = name;
        await profile.SaveCommand.ExecuteAsync(null);
        // A null error means the save went through, which the callers rely on before moving to the
        // next page.
        Assert.Null(profile.ErrorMessage);
    }
}
