/*
 * Request and response records for removing a guardian from a dependent within a group.
 */
using System.Text.Json.Serialization;

namespace Zentevio.Core.Functions;

public sealed record RemoveGuardianRequest(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("dependentId")] string DependentId,
    [property: JsonPropertyName("guardianUserId")] string GuardianUserId
);

/// <summary>
/// Has no properties, so it serializes as an empty JSON object.
/// </summary>
public sealed record RemoveGuardianResponse();
