using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// En mappe til dokumenter i en forening. Tilsvarer <see cref="GalleryFolder"/> for billeder.
/// </summary>
[FirestoreData]
public sealed class DocumentFolder
{
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// The folder belongs to a single association. Unlike GalleryFolder, it has no activity link.
    /// </summary>
    [FirestoreProperty("groupId")]
    public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("name")]
    public string Name { get; set; } = string.Empty;

    [FirestoreProperty("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }
}
