/*
 * Maps a comment document to and from Firestore through the attribute-based serializer; the class
 * only carries data and has no logic of its own.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// En kommentar under et <see cref="Post"/>.
/// </summary>
[FirestoreData]
public sealed class Comment
{
    /// <summary>
    /// Filled from the document's own id when read, not from a stored field.
    /// </summary>
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    [FirestoreProperty("postId")]
    public string PostId { get; set; } = string.Empty;

    [FirestoreProperty("authorId")]
    public string AuthorId { get; set; } = string.Empty;

    [FirestoreProperty("authorName")]
    public string AuthorName { get; set; } = string.Empty;

    [FirestoreProperty("text")]
    public string Text { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }
}
