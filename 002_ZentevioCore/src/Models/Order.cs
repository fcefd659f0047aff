/*
 * Firestore-mapped shop order with its line items stored as a list inside the order document.
 * OrderNumber builds a short label from the document ID: an ID of at least 6 characters, e.g.
 * "abc123xyz", gives "#123XYZ". A shorter ID is shown whole and not upper-cased.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData]
public sealed class OrderItem
{
    /// <summary>
    /// Items have no document of their own, so this is a plain stored field rather than a document
    /// ID.
    /// </summary>
    [FirestoreProperty("id")] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("productId")] public string ProductId { get; set; } = string.Empty;

    [FirestoreProperty("productName")] public string ProductName { get; set; } = string.Empty;

    [FirestoreProperty("unitPrice")] public double UnitPrice { get; set; }

    [FirestoreProperty("quantity")] public int Quantity { get; set; }
}

[FirestoreData]
public sealed class Order
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("userId")] public string UserId { get; set; } = string.Empty;

    [FirestoreProperty("buyerName")] public string BuyerName { get; set; } = string.Empty;

    /// <summary>
    /// Starts as an empty list so a new order can take items without a null check.
    /// </summary>
    [FirestoreProperty("items")] public List<OrderItem> Items { get; set; } = new();

    /// <summary>
    /// Stored as its own field. Nothing in this class recomputes it from Items' unit prices and
    /// quantities.
    /// </summary>
    [FirestoreProperty("totalAmount")] public double TotalAmount { get; set; }

    [FirestoreProperty("paymentStatus")] public OrderPaymentStatus PaymentStatus { get; set; }

    [FirestoreProperty("fulfillmentStatus")] public OrderFulfillmentStatus FulfillmentStatus { get; set; }

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    // Last 6 characters of the document ID, prefixed with #, for human-readable order identification.
    public string OrderNumber => Id.Length >= 6
        ? "#" + Id[^6..].ToUpperInvariant()
        : "#" + Id;
}
