/*
 * Maps a single message document to and from Firestore and carries no logic; only its Id comes
 * from the document path, while each other property is read from its named field.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// En besked i en <see cref="Conversation"/>.
/// </summary>
[FirestoreData]
public sealed class DirectMessage
{
    [FirestoreDocumentId]
    public string Id { get; set; } = string.Empty;

    [FirestoreProperty("authorId")]
    public string AuthorId { get; set; } = string.Empty;

    [FirestoreProperty("authorName")]
    public string AuthorName { get; set; } = string.Empty;

    [FirestoreProperty("text")]
    public string Text { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")]
    public Timestamp CreatedAt { get; set; }
}
