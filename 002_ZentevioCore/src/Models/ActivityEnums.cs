/*
 * Defines the enums that classify an activity, who it is aimed at, who may see its attendees, each
 * attendee's response and its approval state. Firestore converts each of them through the
 * FirestoreEnumNameConverter named in its attribute rather than through its default enum handling.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<ActivityType>))]
public enum ActivityType
{
    training,
    match,
    tournament,
    social,
    meeting,
    trip,
    other,
    camp,
    project,
}

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<ActivityAudience>))]
public enum ActivityAudience
{
    everyone,
    adminsOnly,
    treasurer,
    coach,
    teamLeader,
    leader,
}

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<ActivityAttendeeVisibility>))]
public enum ActivityAttendeeVisibility
{
    everyone,
    moderatorsOnly,
}

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<AttendeeResponse>))]
public enum AttendeeResponse
{
    going,
    notGoing,
    maybe,
}

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<ActivityApprovalStatus>))]
public enum ActivityApprovalStatus
{
    pending,
    approved,
}
