using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// Payment state of an order.
/// </summary>
[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<OrderPaymentStatus>))]
public enum OrderPaymentStatus
{
    PENDING,
    PAID,
    REFUNDED,
}

/// <summary>
/// Fulfillment state of an order's goods, independent of payment.
/// </summary>
[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<OrderFulfillmentStatus>))]
public enum OrderFulfillmentStatus
{
    PROCESSING,
    SHIPPED,
    COMPLETED,
}
