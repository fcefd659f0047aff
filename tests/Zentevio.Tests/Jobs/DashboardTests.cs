/*
 * Fills a group with past, admin-only and upcoming activities and with posts, then checks which of
 * them the dashboard picks and how it greets the signed-in user by nickname or first name.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Dashboard;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.OpenGroup;

namespace Zentevio.Tests.Jobs;

public class DashboardTests
{
    [Fact]
    public async Task Dashboard_greets_by_nickname_or_first_name_and_shows_what_is_next_and_the_newest_posts()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.Seed("activities/past", new Activity { Title = "Forbi", StartDate = InDays(-1) });
        await app.Seed("activities/board", new Activity { Title = "Bestyrelse", StartDate = InDays(0.5), Audience = ActivityAudience.adminsOnly });
        for (var i = 1; i <= 6; i++)
        {
            await app.Seed($"activities/a{i}", new Activity { Title = $"Træning {i}", StartDate = InDays(i) });
            await app.Seed($"posts/p{i}", new Post { Text = $"Opslag {i}", CreatedAt = InDays(-i) });
        }

        // Seeded before the group opens, so the feed is built once from the complete data.
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Anna" });
        // Eight activities are the past one, the board meeting and a1 to a6.
        await TestApp.Until(() => session.Activities.Count == 8 && session.Posts.Count == 6);
        var dashboard = app.Get<DashboardViewModel>();
        // Neither the past activity nor the admin-only board meeting, half a day away, is chosen
        // for a plain member, so a1 is next; the later list stops after four, dropping a6, and the
        // posts are the four newest.
        Assert.Equal("a1", dashboard.NextActivity!.Id);
        Assert.Equal(["a2", "a3", "a4", "a5"], dashboard.LaterActivities.Select(a => a.Id));
        Assert.Equal(["p1", "p2", "p3", "p4"], dashboard.RecentPosts.Select(p => p.Id));

        var user = app.Db.Document($"users/{uid}");
        await user.SetAsync(new AppUser { Name = "Anna Marie Jensen", Nickname = "" });
        await dashboard.LoadAsync();
        // An empty nickname falls back to the first word of Name.
        Assert.Matches("^(Godmorgen|God eftermiddag|Godaften), Anna$", dashboard.Greeting);
        await user.SetAsync(new AppUser { Name = "Anna Marie Jensen", Nickname = "Søs" });
        await dashboard.LoadAsync();
        Assert.EndsWith(", Søs", dashboard.Greeting);
    }
}
