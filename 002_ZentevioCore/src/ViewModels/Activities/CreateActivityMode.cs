/*
 * Immutable records carry the user-entered fields for creating an activity, a duty or a ride,
 * holding data only without checking dates or counts.
 */
using Zentevio.Core.Models;

namespace Zentevio.Core.ViewModels.Activities;

/// <summary>
/// Price and MaxAttendees are nullable, so an absent value stays distinct from zero.
/// </summary>
public sealed record NewActivityInput(
    string Title,
    ActivityType Type,
    string? Notes,
    DateTimeOffset StartDate,
    DateTimeOffset EndDate,
    string? LocationName,
    ActivityAudience Audience,
    ActivityAttendeeVisibility AttendeeVisibility,
    bool IsPaid,
    double? Price,
    int? MaxAttendees,
    bool AllowsGuests
);

public sealed record NewDutyInput(
    string Title,
    string? Notes,
    int Capacity
);

public sealed record NewRideInput(
    string PickupLocationName,
    string? Notes,
    int Seats
);
