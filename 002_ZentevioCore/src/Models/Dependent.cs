using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// En person uden egen konto, som administreres af en eller flere værger.
/// </summary>
[FirestoreData]
public sealed class Dependent
{
    /// <summary>
    /// This id is not a user UID. Once the profile is claimed, the UID is kept in LinkedUserId.
    /// </summary>
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    [FirestoreProperty("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Null when no birth date is known.
    /// </summary>
    [FirestoreProperty("birthDate")]
    public Timestamp? BirthDate { get; set; }

    [FirestoreProperty("avatarURL")]
    public string? AvatarUrl { get; set; }

    /// <summary>Uid-liste over dem der må administrere denne person.</summary>
    [FirestoreProperty("guardianUserIds")]
    public List<string> GuardianUserIds { get; set; } = new();

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }

    /// <summary>Kode som personen kan bruge til at overtage profilen med en egen konto.</summary>
    [FirestoreProperty("claimCode")]
    public string? ClaimCode { get; set; }

    /// <summary>Sat til den uid der har overtaget denne person via en claimCode.</summary>
    [FirestoreProperty("linkedUserId")]
    public string? LinkedUserId { get; set; }
}
