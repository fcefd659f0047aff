using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// En event-opgave – f.eks. "Indkøb" – som medlemmer kan melde sig til, op til <see cref="Capacity"/> personer.
/// </summary>
[FirestoreData]
public sealed class ActivityDuty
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

    /// <summary>Valgfrit starttidspunkt for opgaven.</summary>
    [FirestoreProperty("startTime")]
    public Timestamp? StartTime { get; set; }

    /// <summary>Antal pladser på opgaven – f.eks. 2.</summary>
    [FirestoreProperty("capacity")]
    public int Capacity { get; set; }

    /// <summary>Hvor mange der allerede har meldt sig.</summary>
    [FirestoreProperty("signupCount")]
    public int SignupCount { get; set; }

    [FirestoreProperty("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }

    /// <summary>
    /// Full is checked with &gt;=, so a capacity of 0 is full from the start, and an overbooked
    /// duty stays full.
    /// </summary>
    public bool IsFull => SignupCount >= Capacity;
    /// <summary>
    /// This never goes below 0. Capacity 2 with 3 sign-ups gives 0.
    /// </summary>
    public int RemainingSlots => Math.Max(0, Capacity - SignupCount);
    /// <summary>
    /// Raw counts are shown, e.g. "3/2 tilmeldt" when overbooked.
    /// </summary>
    public string SignupCountDisplay => $"{SignupCount}/{Capacity} tilmeldt";
}

/// <summary>
/// En persons tilmelding til en <see cref="ActivityDuty"/>.
/// </summary>
[FirestoreData]
public sealed class DutySignup
{
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    [FirestoreProperty("userId")]
    public string UserId { get; set; } = string.Empty;

    [FirestoreProperty("userName")]
    public string UserName { get; set; } = string.Empty;

    [FirestoreProperty("avatarURL")]
    public string? AvatarUrl { get; set; }

    [FirestoreProperty("signedUpAt")]
    public Timestamp SignedUpAt { get; set; }
}

/// <summary>
/// Event-hub-status – beregnes ud fra aktivitetens start-/sluttidspunkt mod nu og gemmes ikke på dokumentet.
/// </summary>
public enum EventHubStatus
{
    Upcoming = 0,
    Live = 1,
    Past = 2,
}

/// <summary>
/// Sammenligner aktivitetens start-/slut-Timestamps mod et givent nu.
/// </summary>
public static class EventHubStatusResolver
{
    public static EventHubStatus Status(Activity activity, DateTime now)
    {
        // ToDateTime returns UTC, and DateTime comparison ignores Kind, so now must be given in
        // UTC or the status shifts by the local offset.
        var start = activity.StartDate.ToDateTime();
        var end = activity.EndDate.ToDateTime();

        // Both boundaries count as Live. With start 10:00 and end 12:00, 12:00 is Live and one
        // tick later is Past. If the end is before the start, the status goes straight from
        // Upcoming to Past.
        if (now < start) return EventHubStatus.Upcoming;
        if (now > end) return EventHubStatus.Past;
        return EventHubStatus.Live;
    }

    public static string DisplayName(EventHubStatus status) => status switch
    {
        EventHubStatus.Upcoming => "Kommende",
        EventHubStatus.Live => "I gang nu",
        EventHubStatus.Past => "Afsluttet",
        _ => status.ToString(),
    };

    /// <summary>
    /// Only the wording follows the tense. The caller decides which sign-ups count as confirmed.
    /// </summary>
    public static string RsvpSummary(int confirmedCount, EventHubStatus status) => status switch
    {
        EventHubStatus.Upcoming => $"{confirmedCount} kommer",
        EventHubStatus.Live => $"{confirmedCount} er med",
        EventHubStatus.Past => $"{confirmedCount} var med",
        _ => confirmedCount.ToString(),
    };
}
