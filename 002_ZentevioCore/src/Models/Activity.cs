using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// Enkelt aktivitet – fx træning, møde eller turnering i en forening.
/// </summary>
[FirestoreData]
public sealed class Activity
{
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")]
    public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("title")]
    public string Title { get; set; } = string.Empty;

    [FirestoreProperty("type")]
    public ActivityType? Type { get; set; }

    [FirestoreProperty("notes")]
    public string? Notes { get; set; }

    [FirestoreProperty("startDate")]
    public Timestamp StartDate { get; set; }

    [FirestoreProperty("endDate")]
    public Timestamp EndDate { get; set; }

    [FirestoreProperty("locationName")]
    public string? LocationName { get; set; }

    [FirestoreProperty("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }

    /// <summary>Antal tilmeldte. Valgfrit – kan være <c>null</c>.</summary>
    [FirestoreProperty("attendeeCount")]
    public int? AttendeeCount { get; set; }

    /// <summary>UID'er på alle tilmeldte. Valgfrit – kan være <c>null</c>.</summary>
    [FirestoreProperty("attendeeUserIds")]
    public List<string>? AttendeeUserIds { get; set; }

    /// <summary>Hvem der kan se aktiviteten – valgfri ved oprettelse (ingen sat = alle).</summary>
    [FirestoreProperty("audience")]
    public ActivityAudience? Audience { get; set; }

    /// <summary>Om aktiviteten koster penge.</summary>
    [FirestoreProperty("isPaid")]
    public bool? IsPaid { get; set; }

    [FirestoreProperty("price")]
    public double? Price { get; set; }

    [FirestoreProperty("maxAttendees")]
    public int? MaxAttendees { get; set; }

    /// <summary>Holdet aktiviteten tilhører – valgfri ved oprettelse.</summary>
    [FirestoreProperty("teamId")]
    public string? TeamId { get; set; }

    /// <summary>Svarfrist for tilmelding – valgfri.</summary>
    [FirestoreProperty("responseDeadline")]
    public Timestamp? ResponseDeadline { get; set; }

    [FirestoreProperty("allowsGuests")]
    public bool? AllowsGuests { get; set; }

    /// <summary>Offentliggjort med det samme, eller først når en træner/holdleder/admin har godkendt.</summary>
    [FirestoreProperty("approvalStatus")]
    public ActivityApprovalStatus? ApprovalStatus { get; set; }

    [FirestoreProperty("approvedBy")]
    public string? ApprovedBy { get; set; }

    [FirestoreProperty("approvedAt")]
    public Timestamp? ApprovedAt { get; set; }

    /// <summary>Hvem der kan se listen over hvem der er tilmeldt og hvad de har svaret. Valgfri: <c>null</c> = alle.</summary>
    [FirestoreProperty("attendeeVisibility")]
    public ActivityAttendeeVisibility? AttendeeVisibility { get; set; }

    /// <summary>Aktiverer aktivitetens "Event-hub" — eventets egen mini-app (program, opgaver, live
    /// overblik) i stedet for ren dato/tilmeldings-aktivitet.</summary>
    [FirestoreProperty("eventHubEnabled")]
    public bool? EventHubEnabled { get; set; }

    [FirestoreProperty("coverImageURL")]
    public string? CoverImageUrl { get; set; }

    /// <summary>
    /// A missing audience field counts as everyone, so activities saved without it are shown to the
    /// whole association.
    /// </summary>
    public ActivityAudience EffectiveAudience => Audience ?? ActivityAudience.everyone;

    public ActivityAttendeeVisibility EffectiveAttendeeVisibility => AttendeeVisibility ?? ActivityAttendeeVisibility.everyone;

    /// <summary>Standard <c>Offentliggjort</c> for aktiviteter uden feltet.</summary>
    public ActivityApprovalStatus EffectiveApprovalStatus => ApprovalStatus ?? ActivityApprovalStatus.approved;

    /// <summary>
    /// This goes through EffectiveApprovalStatus, so an activity without the field is never
    /// pending.
    /// </summary>
    public bool IsPendingApproval => EffectiveApprovalStatus == ActivityApprovalStatus.pending;

    /// <summary>Om aktiviteten skal vises i listerne for <paramref name="member"/>.</summary>
    public bool IsVisible(Member member, string currentUserId)
    {
        // The audience check comes first. A member outside the audience never sees the activity,
        // even as its creator, unless they are an admin.
        if (!ActivityAudienceDisplay.Includes(EffectiveAudience, member))
            return false;
        // An approved activity needs nothing beyond the audience check.
        if (!IsPendingApproval)
            return true;

        // A pending activity is shown to a moderator of its own team, even without
        // association-wide moderator rights.
        if (TeamId is { } teamId && member.IsModeratorOnTeam(teamId))
            return true;
        // Otherwise only association moderators and the creator see a pending activity. The
        // creator is matched by exact UID.
        return member.IsModerator || CreatedBy == currentUserId;
    }

    /// <summary>Om <paramref name="member"/> må se listen over hvem der er tilmeldt og hvad de har svaret.</summary>
    public bool ShowsAttendees(Member member) => EffectiveAttendeeVisibility switch
    {
        ActivityAttendeeVisibility.everyone => true,
        ActivityAttendeeVisibility.moderatorsOnly => TeamId is null or "" ? member.IsModeratorOnAnyTeam : member.IsModerator || member.IsModeratorOnTeam(TeamId),
        _ => true,
    };

    /// <summary>
    /// With no type, this gives an empty string, so the UI shows no type label.
    /// </summary>
    public string TypeDisplayName => Type is { } activityType ? ActivityTypeDisplay.Name(activityType) : string.Empty;

    /// <summary>Startdato formateret til UI, fx <c>12. jun 2026 08:30</c>.</summary>
    public string StartDateDisplay => StartDate.ToDateTime().ToLocalTime().ToString("dd. MMM yyyy HH:mm");
}

/// <summary>
/// Et medlems tilmelding til en aktivitet. Dokument-id = medlemmets UID.
/// </summary>
[FirestoreData]
public sealed class ActivityAttendee
{
    [FirestoreDocumentId]
    public string Uid { get; set; } = string.Empty;

    [FirestoreProperty("userId")]
    public string UserId { get; set; } = string.Empty;

    [FirestoreProperty("userName")]
    public string UserName { get; set; } = string.Empty;

    [FirestoreProperty("avatarURL")]
    public string? AvatarUrl { get; set; }

    [FirestoreProperty("signedUpAt")]
    public Timestamp SignedUpAt { get; set; }

    /// <summary>Om tilmeldingen er godkendt. Valgfri – <c>null</c> = godkendt.</summary>
    [FirestoreProperty("isApproved")]
    public bool? IsApproved { get; set; }

    /// <summary>Hvis sandt er tilmeldingen på venteliste.</summary>
    [FirestoreProperty("isWaitlisted")]
    public bool? IsWaitlisted { get; set; }

    /// <summary>Svar på tilmeldingen: kommer / kommer ikke / måske. Valgfri – <c>null</c> = kommer.</summary>
    [FirestoreProperty("response")]
    public AttendeeResponse? Response { get; set; }

    /// <summary>Antal gæster med på tilmeldingen (f.eks. en pårørende) – valgfri.</summary>
    [FirestoreProperty("guestCount")]
    public int? GuestCount { get; set; }

    /// <summary>Valgfri kommentar til tilmeldingen.</summary>
    [FirestoreProperty("comment")]
    public string? Comment { get; set; }

    /// <summary>
    /// A sign-up without a response counts as going, so it takes a seat.
    /// </summary>
    public AttendeeResponse EffectiveResponse => Response ?? AttendeeResponse.going;

    /// <summary>Official app default when a signup omits approval status.</summary>
    public bool IsConfirmed => IsApproved ?? true;

    /// <summary>
    /// A missing flag means the sign-up is not on the waitlist.
    /// </summary>
    public bool IsOnWaitlist => IsWaitlisted ?? false;

    /// <summary>
    /// A missing or negative guest count becomes 0. For example, GuestCount -2 gives 0, and
    /// GuestCount 2 gives a SeatCount of 3 when going.
    /// </summary>
    public int Guests => Math.Max(0, GuestCount ?? 0);

    /// <summary>Pladser denne tilmelding optager (0 hvis de ikke kommer).</summary>
    public int SeatCount => AttendeeResponseDisplay.TakesUpSpot(EffectiveResponse) ? 1 + Guests : 0;
}

/// <summary>
/// Danish names and audience membership rules for ActivityAudience.
/// </summary>
public static class ActivityAudienceDisplay
{
    /// <summary>
    /// Values without a case fall back to the enum name.
    /// </summary>
    public static string Name(ActivityAudience audience) => audience switch
    {
        ActivityAudience.everyone => "Alle",
        ActivityAudience.adminsOnly => "Admins",
        ActivityAudience.treasurer => "Kasserere",
        ActivityAudience.coach => "Trænere",
        ActivityAudience.teamLeader => "Holdledere",
        ActivityAudience.leader => "Ledere",
        _ => audience.ToString(),
    };

    /// <summary>Målgrupper en admin kan vælge for den givne foreningstype (roller afledes fra <see cref="MemberTitleAssignable"/>).</summary>
    public static IReadOnlyList<ActivityAudience> AssignableFor(GroupCategory category)
    {
        // Everyone and admins-only are always offered, whatever the category.
        var audiences = new List<ActivityAudience> { ActivityAudience.everyone, ActivityAudience.adminsOnly };
        foreach (var title in MemberTitleAssignable.For(category))
        {
            // Each title maps to its own audience. Any other title adds another everyone entry, so
            // everyone can appear more than once.
            audiences.Add(title switch
            {
                "treasurer" => ActivityAudience.treasurer,
                "coach" => ActivityAudience.coach,
                "teamLeader" => ActivityAudience.teamLeader,
                "leader" => ActivityAudience.leader,
                _ => ActivityAudience.everyone,
            });
        }
        // The order is everyone, admins-only, then one entry per title in the order
        // MemberTitleAssignable.For returns them.
        return audiences;
    }

    /// <summary>Om <paramref name="member"/> (i den aktuelle forening) hører til målgruppen.</summary>
    public static bool Includes(ActivityAudience audience, Member member)
    {
        // Admins belong to every audience, including each title audience.
        if (member.IsAdmin)
            return true;

        // Titles are compared as exact, case-sensitive strings. A member without a matching title
        // only gets everyone activities, and undefined values exclude everyone but admins.
        return audience switch
        {
            ActivityAudience.everyone => true,
            ActivityAudience.adminsOnly => false,
            ActivityAudience.treasurer => member.Title == "treasurer",
            ActivityAudience.coach => member.Title == "coach",
            ActivityAudience.teamLeader => member.Title == "teamLeader",
            ActivityAudience.leader => member.Title == "leader",
            _ => false,
        };
    }
}

/// <summary>
/// Et programpunkt på tidslinjen for en <see cref="Activity"/> med Event-hub.
/// </summary>
[FirestoreData]
public sealed class EventProgramItem
{
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")]
    public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("activityId")]
    public string ActivityId { get; set; } = string.Empty;

    [FirestoreProperty("title")]
    public string Title { get; set; } = string.Empty;

    [FirestoreProperty("notes")]
    public string? Notes { get; set; }

    [FirestoreProperty("startDateTime")]
    public Timestamp StartDateTime { get; set; }

    [FirestoreProperty("endDateTime")]
    public Timestamp? EndDateTime { get; set; }

    [FirestoreProperty("location")]
    public string? Location { get; set; }

    [FirestoreProperty("type")]
    public EventProgramItemType? Type { get; set; }

    /// <summary>Holdet punktet gælder – valgfri.</summary>
    [FirestoreProperty("teamId")]
    public string? TeamId { get; set; }

    [FirestoreProperty("sortOrder")]
    public int SortOrder { get; set; }

    /// <summary>Valgfri score – sammen med modstanderens score betyder det vundet/tabt/uafgjort.</summary>
    [FirestoreProperty("homeScore")]
    public int? HomeScore { get; set; }

    /// <summary>
    /// OutcomeDisplay needs both scores and reads them from the home side. For example, 3–1 gives
    /// Vundet, 2–2 gives Uafgjort, and a missing away score gives null.
    /// </summary>
    [FirestoreProperty("awayScore")]
    public int? AwayScore { get; set; }

    [FirestoreProperty("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }

    [FirestoreProperty("updatedAt")]
    public Timestamp? UpdatedAt { get; set; }

    /// <summary>Resultat som lille chip der kunne vises i UI – <c>null</c> hvis intet resultat registreret.</summary>
    public string? OutcomeDisplay => HomeScore is not { } home || AwayScore is not { } away
        ? null
        : home > away ? "Vundet" : home < away ? "Tabt" : "Uafgjort";

    /// <summary>Et resultat er registreret, når begge scores er sat.</summary>
    public bool HasResult => HomeScore is not null && AwayScore is not null;

    public string TypeDisplayName => Type is { } programItemType ? EventProgramItemTypeDisplay.Name(programItemType) : string.Empty;

    /// <summary>
    /// No year is shown, e.g. "12. jun 08:30". Month names follow the current culture.
    /// </summary>
    public string StartDisplay => StartDateTime.ToDateTime().ToLocalTime().ToString("dd. MMM HH:mm");
}

public static class EventProgramItemTypeDisplay
{
    public static string Name(EventProgramItemType type) => type switch
    {
        EventProgramItemType.GENERAL => "Generelt",
        EventProgramItemType.MEETING => "Møde",
        EventProgramItemType.MEAL => "Måltid",
        EventProgramItemType.TRANSPORT => "Transport",
        EventProgramItemType.ACTIVITY => "Aktivitet",
        EventProgramItemType.MATCH => "Kamp",
        EventProgramItemType.BREAK => "Pause",
        EventProgramItemType.CEREMONY => "Ceremoni",
        EventProgramItemType.SOCIAL => "Socialt",
        EventProgramItemType.OTHER => "Andet",
        _ => type.ToString(),
    };
}

public static class AttendeeResponseDisplay
{
    public static string Name(AttendeeResponse response) => response switch
    {
        AttendeeResponse.going => "Kommer",
        AttendeeResponse.notGoing => "Kommer ikke",
        AttendeeResponse.maybe => "Måske",
        _ => response.ToString(),
    };

    /// <summary>Kun et "kommer"-svar optager en plads – "kommer ikke"/"måske" gør ikke.</summary>
    public static bool TakesUpSpot(AttendeeResponse response) => response == AttendeeResponse.going;
}

public static class ActivityAttendeeVisibilityDisplay
{
    /// <summary>
    /// Values without a case fall back to the enum name.
    /// </summary>
    public static string Name(ActivityAttendeeVisibility visibility) => visibility switch
    {
        ActivityAttendeeVisibility.everyone => "Alle kan se tilmeldte",
        ActivityAttendeeVisibility.moderatorsOnly => "Kun trænere og admins",
        _ => visibility.ToString(),
    };

    /// <summary>
    /// Values without a case give an empty explanation.
    /// </summary>
    public static string Explanation(ActivityAttendeeVisibility visibility) => visibility switch
    {
        ActivityAttendeeVisibility.everyone => "Alle der kan se aktiviteten, kan også se hvem der er tilmeldt.",
        ActivityAttendeeVisibility.moderatorsOnly => "Medlemmerne ser kun deres eget svar. Trænere, holdledere og admins ser hele listen.",
        _ => string.Empty,
    };
}

public static class ActivityTypeDisplay
{
    /// <summary>
    /// Values without a case fall back to the enum name.
    /// </summary>
    public static string Name(ActivityType type) => type switch
    {
        ActivityType.training => "Træning",
        ActivityType.match => "Kamp",
        ActivityType.tournament => "Turnering",
        ActivityType.social => "Social aktivitet",
        ActivityType.meeting => "Møde",
        ActivityType.trip => "Udflugt",
        ActivityType.other => "Andet",
        ActivityType.camp => "Lejr",
        ActivityType.project => "Projekt",
        _ => type.ToString(),
    };
}
