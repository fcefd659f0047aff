/*
 * Firestore-mapped record for one gallery image, plus read-only helpers that summarise its
 * reactions and parse its image address. Every reaction helper reads through EffectiveReactions,
 * so a missing reactions map behaves like an empty one.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData]
public sealed class GalleryItem
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("imageURL")] public string ImageUrl { get; set; } = string.Empty;

    [FirestoreProperty("caption")] public string? Caption { get; set; }

    [FirestoreProperty("uploadedBy")] public string UploadedBy { get; set; } = string.Empty;

    [FirestoreProperty("uploadedAt")] public Timestamp UploadedAt { get; set; }

    [FirestoreProperty("folderId")] public string FolderId { get; set; } = string.Empty;

    [FirestoreProperty("activityId")] public string? ActivityId { get; set; }

    /// <summary>
    /// Only the values, which are the emoji, are read by the helpers below, so two entries holding
    /// the same emoji count as 2.
    /// </summary>
    [FirestoreProperty("reactions")] public Dictionary<string, string>? Reactions { get; set; }

    /// <summary>
    /// When Reactions is null this builds a new empty dictionary on each read, so anything added to
    /// it is not kept in Reactions.
    /// </summary>
    public Dictionary<string, string> EffectiveReactions => Reactions ?? [];

    /// <summary>
    /// Groups equal emoji and counts each. Groups come out in the order their first occurrence is
    /// enumerated from the dictionary, not sorted by count.
    /// </summary>
    public IReadOnlyList<(string Emoji, int Count)> ReactionSummary =>
        EffectiveReactions.Values
            .GroupBy(e => e)
            .Select(g => (Emoji: g.Key, Count: g.Count()))
            .ToList();

    /// <summary>
    /// Pairs are joined with two spaces, e.g. values 👍, 👍, ❤ give "👍 2  ❤ 1". No reactions gives an
    /// empty string.
    /// </summary>
    public string ReactionSummaryDisplay =>
        string.Join("  ", ReactionSummary.Select(r => $"{r.Emoji} {r.Count}"));

    public bool HasReactions => ReactionSummary.Count > 0;

    /// <summary>
    /// Returns null for an empty, relative or malformed ImageUrl instead of throwing.
    /// </summary>
    public Uri? ImageUri => Uri.TryCreate(ImageUrl, UriKind.Absolute, out var u) ? u : null;
}
