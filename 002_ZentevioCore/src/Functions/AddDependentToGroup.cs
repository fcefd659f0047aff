/*
 * Request and response records for adding a dependent to a group, each property bound to a
 * camelCase JSON field name.
 */
using System.Text.Json.Serialization;

namespace Zentevio.Core.Functions;

/// <summary>
/// BirthDateMillis and ExistingDependentId are nullable, so either may be null or absent in the
/// JSON.
/// </summary>
public sealed record AddDependentToGroupRequest(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("birthDateMillis")] long? BirthDateMillis,
    [property: JsonPropertyName("existingDependentId")] string? ExistingDependentId
);

public sealed record AddDependentToGroupResponse(
    [property: JsonPropertyName("success")] bool Success,
    [property: JsonPropertyName("dependentId")] string DependentId
);
