using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// En bruger i appen (en Firebase Auth-konto). Dokument-id = Firebase Auth UID.
/// </summary>
[FirestoreData]
public sealed class AppUser
{
    /// <summary>
    /// The document id is the Firebase Auth UID, so a user document is looked up directly by UID.
    /// </summary>
    [FirestoreDocumentId]
    public string Uid { get; set; } = string.Empty;

    [FirestoreProperty("name")]
    public string Name { get; set; } = string.Empty;

    [FirestoreProperty("nickname")]
    public string? Nickname { get; set; }

    /// <summary>
    /// Om kontaktoplysninger deles med andre medlemmer i brugerens foreninger.
    /// Mangler feltet, behandles profilen som privat.
    /// </summary>
    [FirestoreProperty("shareContactInfoWithMembers")]
    public bool ShareContactInfoWithMembers { get; set; }

    [FirestoreProperty("email")]
    public string Email { get; set; } = string.Empty;

    [FirestoreProperty("phoneNumber")]
    public string? PhoneNumber { get; set; }

    [FirestoreProperty("avatarURL")]
    public string? AvatarUrl { get; set; }

    /// <summary>
    /// PushTokens starts as an empty list, while FcmTokens stays null when absent.
    /// </summary>
    [FirestoreProperty("pushTokens")]
    public List<string> PushTokens { get; set; } = new();

    [FirestoreProperty("fcmTokens")]
    public List<string>? FcmTokens { get; set; }

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }

    [FirestoreProperty("activeGroupId")]
    public string? ActiveGroupId { get; set; }

    [FirestoreProperty("preferredLanguage")]
    public string? PreferredLanguage { get; set; }
}
