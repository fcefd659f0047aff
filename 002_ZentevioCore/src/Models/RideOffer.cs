using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// Et tilbud om kørsel til en <see cref="Activity"/>; passagererne ligger under det som <see cref="RidePassenger"/>.
/// </summary>
[FirestoreData]
public sealed class RideOffer
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("activityId")] public string ActivityId { get; set; } = string.Empty;

    [FirestoreProperty("createdBy")] public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdByName")] public string CreatedByName { get; set; } = string.Empty;

    [FirestoreProperty("pickupLocationName")] public string? PickupLocationName { get; set; }

    [FirestoreProperty("notes")] public string? Notes { get; set; }

    /// <summary>Ledige pladser i bilen.</summary>
    [FirestoreProperty("seats")] public int Seats { get; set; }

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    public string SeatsDisplay => Seats == 1 ? "1 ledig plads" : $"{Seats} ledige pladser";
}

/// <summary>
/// A passenger on a <see cref="RideOffer"/>. Document id = the passenger's UID.
/// </summary>
[FirestoreData]
public sealed class RidePassenger
{
    [FirestoreProperty("userId")] public string UserId { get; set; } = string.Empty;

    [FirestoreProperty("userName")] public string UserName { get; set; } = string.Empty;

    [FirestoreProperty("avatarURL")] public string? AvatarUrl { get; set; }

    [FirestoreProperty("joinedAt")] public Timestamp JoinedAt { get; set; }
}
