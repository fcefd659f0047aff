using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// A product in the group's shop; an inactive product is retired and only managers see it.
/// </summary>
[FirestoreData]
public sealed class ShopProduct
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("name")] public string Name { get; set; } = string.Empty;

    [FirestoreProperty("description")] public string Description { get; set; } = string.Empty;

    /// <summary>In kroner.</summary>
    [FirestoreProperty("price")] public double Price { get; set; }

    [FirestoreProperty("active")] public bool Active { get; set; }

    [FirestoreProperty("createdBy")] public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    [FirestoreProperty("images")] public List<string> Images { get; set; } = new();

    public string PriceDisplay => $"{Price:N2} kr.";

    /// <summary>The first image is the cover.</summary>
    public string? CoverImageUrl => Images.FirstOrDefault();

    /// <summary>
    /// Null for a missing or relative URL, so callers can skip loading instead of throwing.
    /// </summary>
    public Uri? CoverImageUri => Uri.TryCreate(CoverImageUrl, UriKind.Absolute, out var u) ? u : null;
}
