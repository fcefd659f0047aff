/*
 * Checks the event hub screen: which activities it lists, the status, counts and property
 * notifications for the selected event, and how a moderator's programme items are created,
 * ordered, edited into results and deleted. Items are read back through the view model's
 * collections after waiting for them to arrive.
 */
using System.Collections.Concurrent;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Events;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.OpenGroup;

namespace Zentevio.Tests.Jobs;

public class EventsTests
{
    [Fact]
    public async Task Events_list_the_hub_events_the_member_may_see_with_status_and_turnout()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Bo" });
        // Only cup and camp should appear: board is admin-only for this plain member and plain has
        // no event hub.
        await app.Seed("activities/cup", new Activity { Title = "Cup", EventHubEnabled = true, StartDate = InDays(2), EndDate = InDays(3) });
        await app.Seed("activities/camp", new Activity { Title = "Lejr", EventHubEnabled = true, StartDate = InDays(-3), EndDate = InDays(-2) });
        await app.Seed("activities/board", new Activity { Title = "Bestyrelse", EventHubEnabled = true, Audience = ActivityAudience.adminsOnly });
        await app.Seed("activities/plain", new Activity { Title = "Træning", StartDate = InDays(1) });
        // Four attendees: a with two guests, b maybe, c waitlisted, d unapproved.
        await app.Seed("activities/cup/attendees/a", new ActivityAttendee { GuestCount = 2 });
        await app.Seed("activities/cup/attendees/b", new ActivityAttendee { Response = AttendeeResponse.maybe });
        await app.Seed("activities/cup/attendees/c", new ActivityAttendee { IsWaitlisted = true });
        await app.Seed("activities/cup/attendees/d", new ActivityAttendee { IsApproved = false });
        var events = app.Get<EventsViewModel>();
        // The session holds all four activities while the screen lists two, upcoming cup before
        // past camp.
        await TestApp.Until(() => session.Activities.Count == 4 && events.Events.Count == 2);
        Assert.Equal(["cup", "camp"], events.Events.Select(e => e.Id));

        // Selecting camp first makes the later switch to cup a real change that raises
        // notifications.
        events.SelectedEvent = events.Events[1];
        Assert.Equal(EventHubStatus.Past, events.SelectedStatus);
        var raised = new ConcurrentQueue<string?>();
        events.PropertyChanged += (_, e) => raised.Enqueue(e.PropertyName);
        events.SelectedEvent = events.Events[0];
        Assert.Equal(EventHubStatus.Upcoming, events.SelectedStatus);
        // The view is told to re-read the badge, the counts and the results of the new event.
        Assert.All([nameof(events.SelectedStatus), nameof(events.ConfirmedCount), nameof(events.WaitlistCount), nameof(events.ResultItems)],
            name => Assert.Contains(name, raised));
        // With all four loaded, only a counts as confirmed, and its two guests do not add to the
        // count; c is the one waitlisted.
        await TestApp.Until(() => events.Attendees.Count == 4);
        // Only the approved "going" answer off the waitlist counts as coming.
        Assert.Equal((1, 1), (events.ConfirmedCount, events.WaitlistCount));
    }

    [Fact]
    public async Task A_moderator_adds_edits_with_a_result_and_deletes_programme_items()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.Seed("activities/cup", new Activity { Title = "Cup", EventHubEnabled = true });
        await app.OpenGroupAsync(uid, new Member { Name = "Anna", IsAdmin = true });
        var events = app.Get<EventsViewModel>();
        await TestApp.Until(() => events.Events.Count == 1);
        events.SelectedEvent = events.Events[0];
        // Tomorrow at 09:00 UTC; the items are placed relative to it.
        var start = DateTimeOffset.UtcNow.Date.AddDays(1).AddHours(9);

        await events.CreateProgramItemCommand.ExecuteAsync(new EventsViewModel.NewProgramItemInput("Kamp 1", "", start.AddHours(1), null, "Bane 2", EventProgramItemType.MATCH));
        await TestApp.Until(() => events.ProgramItems.Count == 1);
        await events.CreateProgramItemCommand.ExecuteAsync(new EventsViewModel.NewProgramItemInput("Morgenmad", null, start, null, null, EventProgramItemType.MEAL));
        await TestApp.Until(() => events.ProgramItems.Count == 2);
        // Breakfast at 09:00 is listed before the 10:00 match even though its SortOrder, which
        // follows creation, is 1 against 0.
        Assert.Equal([("Morgenmad", 1), ("Kamp 1", 0)], events.ProgramItems.Select(i => (i.Title, i.SortOrder)));
        var match = events.ProgramItems[1];
        // The empty notes given for the match were stored as null.
        Assert.Equal(("Bane 2", null), (match.Location, match.Notes));

        // A score of 3 to 1 moves the match into ResultItems as won, and the empty location
        // becomes null.
        await events.UpdateProgramItemCommand.ExecuteAsync(new EventsViewModel.UpdateProgramItemInput(
            match.Id, "Kamp 1 mod B93", "Husk trøjer", start.AddHours(1), null, "", EventProgramItemType.MATCH, 3, 1));
        await TestApp.Until(() => events.ResultItems.Count == 1);
        var result = events.ResultItems[0];
        Assert.Equal(("Kamp 1 mod B93", "Husk trøjer", null, EventProgramItemType.MATCH, "Vundet"),
            (result.Title, result.Notes, result.Location, result.Type, result.OutcomeDisplay));

        await events.DeleteProgramItemCommand.ExecuteAsync(result);
        // Deleting the result leaves only breakfast.
        await TestApp.Until(() => events.ProgramItems.Count == 1 && events.ResultItems.Count == 0);
        Assert.Null(events.ErrorMessage);
    }
}
