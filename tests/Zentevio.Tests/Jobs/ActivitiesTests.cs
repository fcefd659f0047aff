/*
 * Drives ActivitiesViewModel end to end against the data store through TestApp, covering listing
 * and approval, answers and who may see them, event hubs, duties and rides. Each test signs up,
 * opens group g1 as a given member, and waits with TestApp.Until, because writes reach the view
 * model only through listener snapshots. Paths given to app.Seed sit under groups/g1, as the raw
 * reads of groups/g1/... show.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Activities;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.OpenGroup;

namespace Zentevio.Tests.Jobs;

public class ActivitiesTests
{
    /// <summary>
    /// Builds an activity that starts the given number of days from now, ends two hours later, and
    /// is open to everyone.
    /// </summary>
    private static NewActivityInput Input(string title, int inDays) => new(
        title, ActivityType.training, null, DateTimeOffset.UtcNow.AddDays(inDays), DateTimeOffset.UtcNow.AddDays(inDays).AddHours(2),
        "Banen", ActivityAudience.everyone, ActivityAttendeeVisibility.everyone, false, 50, null, false);

    /// <summary>Opens the group as the given member and selects activity a1 once it is listed.</summary>
    private static async Task<ActivitiesViewModel> OpenA1(TestApp app, string uid, Member me, Activity a1)
    {
        await app.Seed("activities/a1", a1);
        await app.OpenGroupAsync(uid, me);
        var activities = app.Get<ActivitiesViewModel>();
        // The listing fills from a snapshot, so a1 need not be there the moment the group opens.
        await TestApp.Until(() => activities.VisibleActivities.Any(a => a.Id == "a1"));
        activities.SelectedActivity = activities.VisibleActivities.Single(a => a.Id == "a1");
        return activities;
    }

    /// <summary>
    /// Of four activities, a plain member sees only the approved open one and their own pending
    /// proposal. The admins-only activity and someone else's pending proposal stay hidden.
    /// </summary>
    [Fact]
    public async Task A_plain_member_sees_what_they_may_and_their_new_activity_awaits_approval()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        // A member with no title or admin flag is a plain member.
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Bo" });
        await app.Seed("activities/open", new Activity { Title = "Træning", StartDate = InDays(1) });
        await app.Seed("activities/board", new Activity { Title = "Bestyrelse", Audience = ActivityAudience.adminsOnly });
        await app.Seed("activities/other", new Activity { Title = "Andens forslag", CreatedBy = "x", ApprovalStatus = ActivityApprovalStatus.pending });
        var activities = app.Get<ActivitiesViewModel>();

        await activities.CreateActivityCommand.ExecuteAsync(Input("Mit forslag", 2));
        // session.Activities holds all four while the view model filters them, so both counts are
        // awaited together.
        await TestApp.Until(() => session.Activities.Count == 4 && activities.VisibleActivities.Count == 2);
        var mine = activities.VisibleActivities[0];
        // Created by a plain member, the activity is stored as pending under the creator's uid,
        // with no price.
        Assert.Equal(("Mit forslag", uid, ActivityApprovalStatus.pending, null), (mine.Title, mine.CreatedBy, mine.ApprovalStatus, mine.Price));
        // The new proposal is listed ahead of open even though it starts a day later.
        Assert.Equal("open", activities.VisibleActivities[1].Id);
    }

    [Fact]
    public async Task A_moderator_creates_an_approved_activity_switches_its_event_hub_and_deletes_it()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        // The leader title makes the creator a moderator, so the new activity is approved at once.
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Anna", Title = "leader" });
        var activities = app.Get<ActivitiesViewModel>();
        await activities.CreateActivityCommand.ExecuteAsync(Input("Stævne", 3));
        await TestApp.Until(() => activities.VisibleActivities.Count == 1);
        activities.SelectedActivity = activities.VisibleActivities[0];
        Assert.Equal(ActivityApprovalStatus.approved, activities.SelectedActivity.ApprovalStatus);

        await activities.SetEventHubEnabledCommand.ExecuteAsync(true);
        // Each toggle is awaited on the session data, so the change has made its round trip
        // through the store before the next one is sent.
        await TestApp.Until(() => session.Activities.Single().EventHubEnabled == true);
        await activities.SetEventHubEnabledCommand.ExecuteAsync(false);
        await TestApp.Until(() => session.Activities.Single().EventHubEnabled == false);

        // Deleting with no argument removes the selected activity and clears the selection, with
        // no error.
        await activities.DeleteActivityCommand.ExecuteAsync(null);
        await TestApp.Until(() => session.Activities.Count == 0);
        Assert.Null(activities.SelectedActivity);
        Assert.Null(activities.ErrorMessage);
    }

    [Fact]
    public async Task Opening_an_activity_shows_everyones_answers_only_where_the_member_may_see_them()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.Seed("activities/a1/attendees/x", new ActivityAttendee { UserName = "Cecilie" });
        await app.Seed($"activities/a1/attendees/{uid}", new ActivityAttendee { UserName = "Bo", Response = AttendeeResponse.maybe });
        // With answers visible to moderators only, a plain member sees just their own answer, not
        // the one seeded under x.
        var hidden = new Activity { Title = "Træning", AttendeeVisibility = ActivityAttendeeVisibility.moderatorsOnly };
        var activities = await OpenA1(app, uid, new Member { Name = "Bo" }, hidden);
        await TestApp.Until(() => activities.MyAttendee is not null);
        Assert.Equal([uid], activities.Attendees.Select(a => a.Uid));

        // Reseeding the member with the leader title raises CanManage through the member listener.
        await app.Seed($"members/{uid}", new Member { Name = "Bo", UserId = uid, Title = "leader" });
        await TestApp.Until(() => activities.CanManage);
        // Clearing and then reselecting the activity makes the view model load attendees again,
        // this time both of them.
        activities.SelectedActivity = null;
        activities.SelectedActivity = activities.VisibleActivities.Single();
        await TestApp.Until(() => activities.Attendees.Count == 2);
    }

    [Fact]
    public async Task A_member_answers_going_maybe_not_going_and_withdraws_the_answer()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var activities = await OpenA1(app, uid, new Member { Name = "Bo" }, new Activity { Title = "Træning" });
        // Each answer replaces the previous one, and the wait sees it come back through the data
        // before the next answer is sent.
        foreach (var response in new[] { AttendeeResponse.going, AttendeeResponse.maybe, AttendeeResponse.notGoing })
        {
            await activities.SetMyResponseCommand.ExecuteAsync(response);
            await TestApp.Until(() => activities.MyAttendee?.Response == response);
        }

        // The stored answer carries the member's name and the user's uid.
        Assert.Equal(("Bo", uid), (activities.MyAttendee!.UserName, activities.MyAttendee.UserId));
        await activities.CancelMyResponseCommand.ExecuteAsync(null);
        await TestApp.Until(() => activities.MyAttendee is null);
        // Withdrawing an answer deletes the attendee document.
        Assert.False((await app.Db.Document($"groups/g1/activities/a1/attendees/{uid}").GetSnapshotAsync()).Exists);
    }

    [Fact]
    public async Task The_creator_adds_a_duty_members_sign_up_and_leave_and_the_duty_is_deleted()
    {
        // The comment below says the server keeps the duty count, and this test starts TestApp
        // with the backend.
        using var app = await TestApp.WithBackendAsync();
        var uid = await app.SignUpAsync();
        var stævne = new Activity { Title = "Stævne", CreatedBy = uid };
        var activities = await OpenA1(app, uid, new Member { Name = "Bo" }, stævne);
        // The title is trimmed before saving, and the capacity stays at two.
        await activities.CreateDutyCommand.ExecuteAsync(new NewDutyInput(" Kagebord ", null, 2));
        await TestApp.Until(() => activities.Duties.Count == 1);
        var duty = activities.Duties[0];
        Assert.Equal(("Kagebord", 2), (duty.Title, duty.Capacity));

        // A second TestApp on the same backend plays another member with their own sign-in.
        using var member = new TestApp(app);
        var memberUid = await member.SignUpAsync("cai@example.dk");
        var theirs = await OpenA1(member, memberUid, new Member { Name = "Cai" }, stævne);
        await TestApp.Until(() => theirs.Duties.Count == 1);
        await activities.SignUpForDutyCommand.ExecuteAsync(duty);
        await theirs.SignUpForDutyCommand.ExecuteAsync(theirs.Duties[0]);
        // The server keeps the count; a second screen reads the sign-up back from the data.
        await TestApp.Until(() => activities.Duties.Single().SignupCountDisplay == "2/2 tilmeldt");
        var other = app.Get<ActivitiesViewModel>();
        // A fresh view model given the same selection finds the sign-up in the stored data, not in
        // the first view model's memory.
        other.SelectedActivity = activities.SelectedActivity;
        await TestApp.Until(() => other.MySignedUpDutyIds.Contains(duty.Id));

        await theirs.CancelDutySignupCommand.ExecuteAsync(duty);
        // Cancelling clears the local set at once, without waiting for a snapshot, and deletes the
        // signup document.
        Assert.Empty(theirs.MySignedUpDutyIds);
        Assert.False((await app.Db.Document($"groups/g1/activities/a1/duties/{duty.Id}/signups/{memberUid}").GetSnapshotAsync()).Exists);
        // The count drops from 2/2 to 1/2 once the cancellation has gone through.
        await TestApp.Until(() => activities.Duties.Single().SignupCountDisplay == "1/2 tilmeldt");

        await activities.DeleteDutyCommand.ExecuteAsync(duty);
        await TestApp.Until(() => activities.Duties.Count == 0);
    }

    [Fact]
    public async Task A_driver_offers_a_ride_a_member_joins_and_leaves_and_the_driver_withdraws_it()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var activities = await OpenA1(app, uid, new Member { Name = "Bo" }, new Activity { Title = "Udekamp" });
        // An empty notes string is stored as null, and the ride takes the driver's member name.
        await activities.CreateRideCommand.ExecuteAsync(new NewRideInput("Hallen", "", 3));
        await TestApp.Until(() => activities.Rides.Count == 1);
        var ride = activities.Rides[0];
        Assert.Equal(("Bo", "Hallen", null, 3), (ride.CreatedByName, ride.PickupLocationName, ride.Notes, ride.Seats));

        await activities.JoinRideCommand.ExecuteAsync(ride);
        var other = app.Get<ActivitiesViewModel>();
        other.SelectedActivity = activities.SelectedActivity;
        // As with duties, a second view model reads the passenger entry back from the data.
        await TestApp.Until(() => other.MyRideIds.Contains(ride.Id));
        await activities.LeaveRideCommand.ExecuteAsync(ride);
        // Leaving clears MyRideIds at once and deletes the passenger document.
        Assert.Empty(activities.MyRideIds);
        Assert.False((await app.Db.Document($"groups/g1/activities/a1/rides/{ride.Id}/passengers/{uid}").GetSnapshotAsync()).Exists);

        await activities.DeleteRideCommand.ExecuteAsync(ride);
        await TestApp.Until(() => activities.Rides.Count == 0);
    }
}
