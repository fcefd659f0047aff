/*
 * Checks the pure visibility, seat and event hub rules on Activity and ActivityAttendee. Each case
 * builds its models in memory with the shared Member and Utc builders, so no store or service is
 * involved.
 */
using Zentevio.Core.Models;
using static Zentevio.Tests.Core.Fixtures;

namespace Zentevio.Tests.Core;

public class ActivityRulesTests
{
    /// <summary>
    /// Titles must match the audience name exactly and by case, so "Treasurer" misses the treasurer
    /// audience. An unknown audience such as 99 hides the activity, while no audience counts as
    /// everyone.
    /// </summary>
    [Theory]
    [InlineData(null, null, true)]
    [InlineData(ActivityAudience.everyone, null, true)]
    [InlineData(ActivityAudience.adminsOnly, null, false)]
    [InlineData(ActivityAudience.treasurer, "treasurer", true)]
    [InlineData(ActivityAudience.treasurer, "Treasurer", false)]
    [InlineData(ActivityAudience.treasurer, "leader", false)]
    [InlineData(ActivityAudience.coach, "coach", true)]
    [InlineData(ActivityAudience.teamLeader, "teamLeader", true)]
    [InlineData(ActivityAudience.leader, "leader", true)]
    [InlineData((ActivityAudience)99, "leader", false)]
    public void Approved_activity_is_shown_to_its_audience(ActivityAudience? audience, string? title, bool visible)
    {
        var activity = new Activity { Audience = audience, CreatedBy = "someone" };
        Assert.Equal(visible, activity.IsVisible(Member(title: title), "u1"));
        // Admins belong to every audience.
        Assert.True(activity.IsVisible(Member(admin: true), "u1"));
    }

    /// <summary>
    /// Being the creator adds nothing once an activity is approved, because only pending activities
    /// are shown to their creator.
    /// </summary>
    [Fact]
    public void Creator_outside_the_audience_does_not_see_own_activity()
    {
        var activity = new Activity { Audience = ActivityAudience.adminsOnly, CreatedBy = "u1" };
        Assert.False(activity.IsVisible(Member(), "u1"));
    }

    /// <summary>
    /// A treasurer role on the activity's own team is not a moderator role, so it gives no more
    /// than plain membership.
    /// </summary>
    [Theory]
    [InlineData("other", false)]
    [InlineData("u1", true)]
    public void Pending_activity_is_shown_to_its_creator_only_among_plain_members(string createdBy, bool visible)
    {
        var activity = new Activity { ApprovalStatus = ActivityApprovalStatus.pending, CreatedBy = createdBy, TeamId = "t1" };
        Assert.True(activity.IsPendingApproval);
        Assert.Equal(visible, activity.IsVisible(Member(), "u1"));
        Assert.Equal(visible, activity.IsVisible(Member(teams: ("t1", TeamRole.treasurer)), "u1"));
    }

    /// <summary>
    /// Only the coach and team leader roles count, and only on the team the activity belongs to.
    /// </summary>
    [Theory]
    [InlineData(TeamRole.coach, "t1", true)]
    [InlineData(TeamRole.teamLeader, "t1", true)]
    [InlineData(TeamRole.coach, "t2", false)]
    [InlineData(TeamRole.member, "t1", false)]
    public void Pending_activity_is_shown_to_moderators_of_its_own_team(TeamRole role, string memberTeam, bool visible)
    {
        var activity = new Activity { ApprovalStatus = ActivityApprovalStatus.pending, CreatedBy = "other", TeamId = "t1" };
        Assert.Equal(visible, activity.IsVisible(Member(teams: (memberTeam, role)), "u1"));
    }

    /// <summary>
    /// Admins and members titled leader see pending activities on any team, here one with no team
    /// set.
    /// </summary>
    [Theory]
    [InlineData(true, null)]
    [InlineData(false, "leader")]
    public void Pending_activity_is_shown_to_association_moderators(bool admin, string? title)
    {
        var activity = new Activity { ApprovalStatus = ActivityApprovalStatus.pending, CreatedBy = "other" };
        Assert.True(activity.IsVisible(Member(admin: admin, title: title), "u1"));
    }

    [Fact]
    public void Missing_approval_status_counts_as_approved()
    {
        var activity = new Activity { CreatedBy = "other", TeamId = "t1" };
        Assert.False(activity.IsPendingApproval);
        Assert.True(activity.IsVisible(Member(), "u1"));
    }

    /// <summary>
    /// A missing response takes one seat, like going with no guests. Going takes one seat plus its
    /// guests, and a negative guest count counts as none, so going with -2 gives 1. Maybe and not
    /// going take no seats.
    /// </summary>
    [Theory]
    [InlineData(null, null, 1)]
    [InlineData(AttendeeResponse.going, 2, 3)]
    [InlineData(AttendeeResponse.going, -2, 1)]
    [InlineData(AttendeeResponse.maybe, 2, 0)]
    [InlineData(AttendeeResponse.notGoing, 1, 0)]
    public void Only_going_takes_seats_for_itself_and_its_guests(AttendeeResponse? response, int? guests, int seats)
    {
        Assert.Equal(seats, new ActivityAttendee { Response = response, GuestCount = guests }.SeatCount);
    }

    /// <summary>
    /// For an activity from 10 to 12, a tick before 10 is Upcoming, 10 and 12 exactly are Live, and
    /// a tick after 12 is Past. With the end before the start there is no live window, so 11 reads
    /// Upcoming and 12 already reads Past.
    /// </summary>
    [Theory]
    [InlineData(10, 12, 10, -1, EventHubStatus.Upcoming)]
    [InlineData(10, 12, 10, 0, EventHubStatus.Live)]
    [InlineData(10, 12, 12, 0, EventHubStatus.Live)]
    [InlineData(10, 12, 12, 1, EventHubStatus.Past)]
    [InlineData(12, 10, 11, 0, EventHubStatus.Upcoming)]
    [InlineData(12, 10, 12, 0, EventHubStatus.Past)]
    public void Event_hub_status_counts_both_boundaries_as_live(int startHour, int endHour, int nowHour, int ticks, EventHubStatus status)
    {
        var activity = new Activity { StartDate = Utc(startHour), EndDate = Utc(endHour) };
        Assert.Equal(status, EventHubStatusResolver.Status(activity, Utc(nowHour).ToDateTime().AddTicks(ticks)));
    }
}
