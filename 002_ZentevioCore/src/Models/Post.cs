using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// Et opslag i foreningens feed eller i en aktivitets journal; kommentarerne er <see cref="Comment"/>.
/// </summary>
[FirestoreData]
public sealed class Post
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("authorId")] public string AuthorId { get; set; } = string.Empty;

    [FirestoreProperty("authorName")] public string AuthorName { get; set; } = string.Empty;

    [FirestoreProperty("text")] public string Text { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    /// <summary>The activity whose journal the post belongs to; null on a plain feed post.</summary>
    [FirestoreProperty("activityId")] public string? ActivityId { get; set; }

    [FirestoreProperty("visibility")] public PostVisibilitySurface? Visibility { get; set; }

    [FirestoreProperty("commentCount")] public int CommentCount { get; set; }

    /// <summary>
    /// Keyed by reacting user, one emoji each, as on GalleryItem. Null when the field is absent.
    /// </summary>
    [FirestoreProperty("reactions")] public Dictionary<string, string>? Reactions { get; set; }

    /// <summary>Counts per distinct emoji, e.g. "👍 2  ❤️ 1".</summary>
    public string ReactionSummaryDisplay =>
        string.Join("  ", (Reactions ?? []).Values.GroupBy(e => e).Select(g => $"{g.Key} {g.Count()}"));
}
