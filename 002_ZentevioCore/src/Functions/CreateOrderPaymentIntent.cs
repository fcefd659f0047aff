/*
 * Request and response records for creating an order payment intent. The attributes give each
 * property a camelCase JSON name, and a request carries a group id plus item lines.
 */
namespace Zentevio.Core.Functions;

using System.Text.Json.Serialization;

/// <summary>
/// One order line, holding a product id and its quantity.
/// </summary>
public sealed record OrderLineRequest(
    [property: JsonPropertyName("productId")] string ProductId,
    [property: JsonPropertyName("quantity")] int Quantity);

public sealed record CreateOrderPaymentIntentRequest(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("items")] List<OrderLineRequest> Items,
    [property: JsonPropertyName("shippingAddress")] string? ShippingAddress = null);

public sealed record CreateOrderPaymentIntentResponse(
    [property: JsonPropertyName("orderId")] string OrderId,
    [property: JsonPropertyName("clientSecret")] string ClientSecret,
    [property: JsonPropertyName("connectedAccountId")] string ConnectedAccountId);
