using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>Den indloggede konto – tilsvarer en Firebase Auth-bruger.</summary>
public sealed class AuthUser
{
    /// <summary>
    /// The values are init-only and cannot change after the object is created.
    /// </summary>
    public string Uid { get; init; } = string.Empty;
    public string? Email { get; init; }
    public string? DisplayName { get; init; }
    public string? PhotoUrl { get; init; }
}

/// <summary>
/// En samtale mellem to brugere eller i et navngivet rum. Id for en samtale mellem to brugere er
/// deterministisk (<see cref="ComputeId"/>), så de altid lander i samme samtale. <see cref="Name"/> er kun sat
/// for et rum; ellers udledes navnet af den anden deltager.
/// </summary>
[FirestoreData]
public sealed class Conversation
{
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    [FirestoreProperty("participantIds")]
    public List<string> ParticipantIds { get; set; } = new();

    [FirestoreProperty("name")]
    public string? Name { get; set; }

    [FirestoreProperty("createdBy")]
    public string? CreatedBy { get; set; }

    [FirestoreProperty("createdAt")]
    public Timestamp? CreatedAt { get; set; }

    [FirestoreProperty("lastMessageText")]
    public string? LastMessageText { get; set; }

    [FirestoreProperty("lastMessageAuthorId")]
    public string? LastMessageAuthorId { get; set; }

    [FirestoreProperty("lastMessageAt")]
    public Timestamp? LastMessageAt { get; set; }

    /// <summary>
    /// Any non-null name makes this a room, including an empty one.
    /// </summary>
    public bool IsRoom => Name is not null;

    /// <summary>Deterministisk id ud fra to brugeres UID'er (sorteret alfabetisk, så rækkefølgen ikke spiller ind).</summary>
    public static string ComputeId(string userIdA, string userIdB)
    {
        // The ordinal sort keeps the id independent of culture. ComputeId("b", "a") and
        // ComputeId("a", "b") both give "a_b".
        var sorted = new[] { userIdA, userIdB };
        Array.Sort(sorted, StringComparer.Ordinal);
        return string.Join("_", sorted);
    }

    /// <summary>
    /// This returns null when the list is empty or holds only the current user. In a room it
    /// returns the first other participant.
    /// </summary>
    public string? OtherParticipantId(string currentUserId) =>
        ParticipantIds.FirstOrDefault(id => id != currentUserId);
}
