/*
 * Exercises the group session behind the shell: opening a group fills every feed, activities
 * narrow to the member's teams when the group asks for it, open screens follow a switch of group,
 * disposed screens and a signed-out user stop receiving updates, and a missing group still
 * completes its first load. Data is seeded straight into the database and each check waits on
 * session or screen state.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;
using Zentevio.Core.ViewModels.Activities;
using Zentevio.Core.ViewModels.Administration;
using Zentevio.Core.ViewModels.Communication;
using Zentevio.Core.ViewModels.Events;
using Zentevio.Core.ViewModels.Finance;
using Zentevio.Core.ViewModels.Profile;
using Zentevio.Core.ViewModels.Shell;
using Zentevio.Core.ViewModels.Shop;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

/// <summary>
/// Runs in the Onboarding collection with onboarding state reset per test; the sign-out test sets
/// the welcome flag.
/// </summary>
[Collection(TestApp.Onboarding)]
public class GroupSessionTests
{
    public GroupSessionTests() => TestApp.ResetOnboarding();

    [Fact]
    public async Task Opening_a_group_fills_the_session_and_scopes_activities_to_the_members_teams()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        // The local Seed writes under groups/g1; the group document itself is set separately with
        // scoping on.
        async Task Seed(string path, object value) => await app.Db.Document($"groups/g1/{path}").SetAsync(value);
        await app.Db.Document("groups/g1").SetAsync(new Group { Name = "FC Test", TeamScopedVisibilityEnabled = true });
        await Seed("teams/t1", new Team { Name = "U12" });
        await Seed("activities/a0", new Activity { Title = "For alle" });
        await Seed("activities/a1", new Activity { Title = "U12-træning", TeamId = "t1" });
        await Seed("activities/a2", new Activity { Title = "U14-træning", TeamId = "t2" });
        await Seed("posts/p1", new Post { Text = "Velkommen" });
        await Seed("galleryFolders/f1", new GalleryFolder { Name = "Sommer" });
        await Seed("gallery/i1", new GalleryItem { FolderId = "f1" });
        await Seed("products/on", new ShopProduct { Name = "Trøje", Active = true });
        // A product with Active left unset is not loaded, so Products holds only on.
        await Seed("products/off", new ShopProduct { Name = "Udgået" });
        await Seed("documentFolders/d1", new DocumentFolder { Name = "Referater" });
        await Seed("documents/doc1", new GroupDocument { FileName = "referat.pdf" });

        // The session is taken before Initialize, and the same object is filled for the opened
        // group.
        var session = app.Get<ShellViewModel>().Session;
        app.Get<ShellViewModel>().Initialize(new Group { Id = "g1" });
        // Before the user is a member, all three activities show even though scoping is on.
        await TestApp.Until(() => session.IsInitialLoadComplete && session.Activities.Count == 3 && new[]
        {
            session.Teams.Count, session.Posts.Count, session.GalleryFolders.Count,
            session.GalleryItems.Count, session.Products.Count, session.DocumentFolders.Count, session.Documents.Count,
        }.All(n => n == 1));
        Assert.Equal("FC Test", session.Group!.Name);
        Assert.Equal(["t1", "p1", "f1", "i1", "on", "d1"], new[]
        {
            session.Teams.Single().Id, session.Posts.Single().Id, session.GalleryFolders.Single().Id,
            session.GalleryItems.Single().Id, session.Products.Single().Id, session.DocumentFolders.Single().Id,
        });

        // Once the user is a member of t1, activities narrow to t1's and those without a team.
        await Seed($"members/{uid}", new Member { Name = "Anna", UserId = uid, TeamId = "t1" });
        // a2, for team t2, drops out once the membership arrives.
        await TestApp.Until(() => session.Members.Count == 1 && string.Join(",", session.Activities.Select(a => a.Id)) == "a0,a1");
    }

    [Fact]
    public async Task Team_scoping_follows_the_group_when_it_is_turned_on_and_when_another_group_is_opened()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.Seed("activities/a0", new Activity { Title = "For alle" });
        await app.Seed("activities/a1", new Activity { Title = "U12-træning", TeamId = "t1" });
        await app.Seed("activities/a2", new Activity { Title = "U14-træning", TeamId = "t2" });
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Anna", TeamId = "t1" });
        // Ids are sorted so the order of snapshots does not matter.
        string Ids() => string.Join(",", session.Activities.Select(a => a.Id).Order());
        await TestApp.Until(() => Ids() == "a0,a1,a2");

        // Turning scoping on narrows the feed, with no change to the member list.
        await app.Db.Document("groups/g1").UpdateAsync("teamScopedVisibilityEnabled", true);
        // Only a2, tied to t2, drops out.
        await TestApp.Until(() => Ids() == "a0,a1");

        // Another group without scoping shows all its activities, whichever of its snapshots comes first.
        await app.Db.Document("groups/g2").SetAsync(new Group { Name = "IF Andet" });
        await app.Db.Document($"groups/g2/members/{uid}").SetAsync(new Member { Name = "Anna", UserId = uid, TeamId = "t1" });
        await app.Db.Document("groups/g2/activities/b1").SetAsync(new Activity { Title = "U14-træning", TeamId = "t2" });
        // The g2 member document puts Anna on t1, so b1 for t2 showing proves scoping is off
        // there.
        app.Get<ShellViewModel>().Initialize(new Group { Id = "g2" });
        // Ids() equal to b1 also shows g1's activities are gone.
        await TestApp.Until(() => session.Group?.Name == "IF Andet" && session.Members.Count == 1 && Ids() == "b1");
    }

    [Fact]
    public async Task Open_screens_follow_a_switch_to_another_group()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        // Writes path-g1 under g1 and path-g2 under g2, so each shown id names the group it came
        // from.
        async Task SeedBoth(string path, Func<string, object> value)
        {
            foreach (var group in new[] { "g1", "g2" })
            {
                await app.Db.Document($"groups/{group}/{path}-{group}").SetAsync(value(group));
            }
        }

        await SeedBoth("products/p", _ => new ShopProduct { Name = "Trøje" });
        await SeedBoth("membershipFees/f", _ => new MembershipFee { MemberId = uid });
        await SeedBoth("conversations/c", _ => new Conversation { ParticipantIds = [uid, "bo"] });
        await SeedBoth("joinRequests/r", group => new JoinRequest { GroupId = group });
        await app.Db.Document("groups/g2").SetAsync(new Group { Name = "IF Andet" });
        // Anna is admin in both groups, so finance and administration keep showing all fees and
        // join requests after the switch.
        await app.Db.Document($"groups/g2/members/{uid}").SetAsync(new Member { Name = "Anna", UserId = uid, IsAdmin = true });
        await app.OpenGroupAsync(uid, new Member { Name = "Anna", IsAdmin = true });
        using var shop = app.Get<ShopViewModel>();
        using var finance = app.Get<FinanceViewModel>();
        using var conversations = app.Get<ConversationsViewModel>();
        using var administration = app.Get<AdministrationViewModel>();
        // The fee id appears twice: once in Fees, which the admin sees in full, and once in
        // MyFees, since the fee's MemberId is the user.
        string Shown() => string.Join(",", shop.Products.Select(p => p.Id).Concat(finance.Fees.Select(f => f.Id))
            .Concat(finance.MyFees.Select(f => f.Id)).Concat(conversations.Conversations.Select(c => c.Id))
            .Concat(administration.JoinRequests.Select(r => r.Id)));
        await TestApp.Until(() => Shown() == "p-g1,f-g1,f-g1,c-g1,r-g1");

        // Initialize on the shell is all it takes; the four screens are the same instances as
        // before.
        app.Get<ShellViewModel>().Initialize(new Group { Id = "g2" });
        await TestApp.Until(() => Shown() == "p-g2,f-g2,f-g2,c-g2,r-g2");
    }

    [Fact]
    public async Task Closed_screens_no_longer_follow_the_session()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.OpenGroupAsync(uid, new Member { Name = "Anna", Title = "treasurer" });
        var raised = new ConcurrentQueue<string?>();
        INotifyPropertyChanged[] screens =
            [app.Get<ActivitiesViewModel>(), app.Get<EventsViewModel>(), app.Get<FinanceViewModel>(), app.Get<ShopViewModel>()];
        foreach (var screen in screens)
        {
            // Each screen is subscribed and then disposed at once, so any notification after this
            // comes from a screen that still listens.
            screen.PropertyChanged += (_, e) => raised.Enqueue($"{screen.GetType().Name}.{e.PropertyName}");
            ((IDisposable)screen).Dispose();
        }

        await app.Db.Document("groups/g2").SetAsync(new Group { Name = "IF Andet" });
        await app.Db.Document($"groups/g2/members/{uid}").SetAsync(new Member { Name = "Anna", UserId = uid, Title = "treasurer" });
        var session = app.Get<ShellViewModel>().Session;
        app.Get<ShellViewModel>().Initialize(new Group { Id = "g2" });
        await TestApp.Until(() => session.Group?.Name == "IF Andet" && session.Members.Count == 1);
        // The extra wait gives late updates time to arrive before asserting none came.
        await Task.Delay(300);
        Assert.Empty(raised);
    }

    [Fact]
    public async Task A_missing_group_still_reports_readiness()
    {
        using var app = new TestApp();
        await app.SignUpAsync();
        var shell = app.Get<ShellViewModel>();
        // No document exists for gone; the load still completes with Group left null.
        shell.Initialize(new Group { Id = "gone" });
        await TestApp.Until(() => shell.Session.IsInitialLoadComplete);
        Assert.Null(shell.Session.Group);
    }

    [Fact]
    public async Task Signing_out_from_the_profile_returns_to_login_and_stops_the_session()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        // With the welcome already seen, signing out routes to Login rather than Welcome.
        app.Get<IOnboardingLocalState>().MarkWelcomeSeen();
        // Only the member document is seeded; the group document itself is absent.
        await app.Db.Document($"groups/g1/members/{uid}").SetAsync(new Member { Name = "Anna", UserId = uid });
        var shell = app.Get<ShellViewModel>();
        shell.Initialize(new Group { Id = "g1" });
        await TestApp.Until(() => shell.Session.Members.Count == 1);

        await app.Get<ProfileViewModel>().SignOutCommand.ExecuteAsync(null);
        Assert.False(app.Auth.IsSignedIn);
        Assert.Equal(Routes.Login, app.Navigation.Last.Route);

        // A member added after sign-out never reaches the session, which still holds just Anna.
        await app.Db.Document("groups/g1/members/m2").SetAsync(new Member { Name = "Bo" });
        await Task.Delay(300);
        Assert.Single(shell.Session.Members);
    }
}
