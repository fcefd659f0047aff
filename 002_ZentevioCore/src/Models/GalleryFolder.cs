using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// En mappe til billeder i foreningen – bruges til at samle billeder i grupper.
/// </summary>
[FirestoreData]
public sealed class GalleryFolder
{
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// The folder belongs to a single association. ActivityId is null for ordinary albums and set
    /// for an album tied to an activity or trip.
    /// </summary>
    [FirestoreProperty("groupId")]
    public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("name")]
    public string Name { get; set; } = string.Empty;

    [FirestoreProperty("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }

    /// <summary>Tilknyttet aktivitet/udflugt – valgfri (til udflugtsalbum).</summary>
    [FirestoreProperty("activityId")]
    public string? ActivityId { get; set; }
}
