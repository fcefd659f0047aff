/*
 * Holds a function response's list of group ids, read from "groupIds".
 */
namespace Zentevio.Core.Functions;

using System.Text.Json.Serialization;

public sealed record ClaimDependentResponse(
    [property: JsonPropertyName("groupIds")] List<string> GroupIds);
