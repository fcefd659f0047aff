/*
 * Request and response records for a membership-fee payment intent, with camelCase JSON names set
 * by the attributes.
 */
namespace Zentevio.Core.Functions;

using System.Text.Json.Serialization;

public sealed record CreatePaymentIntentRequest(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("membershipFeeId")] string MembershipFeeId);

/// <summary>
/// Gives back a client secret and connected account id.
/// </summary>
public sealed record CreatePaymentIntentResponse(
    [property: JsonPropertyName("clientSecret")] string ClientSecret,
    [property: JsonPropertyName("connectedAccountId")] string ConnectedAccountId);
