using System.Text.Json.Serialization;

namespace Zentevio.Core.Functions;

/// <summary>
/// Names the group and the pending activity to publish.
/// </summary>
public sealed record ApproveActivityRequest(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("activityId")] string ActivityId);

/// <summary>
/// Empty record; response content is not read.
/// </summary>
public sealed record ApproveActivityResponse();
