/*
 * Request and response records for a profile update call, with camelCase JSON names.
 */
namespace Zentevio.Core.Functions;

using System.Text.Json.Serialization;

/// <summary>
/// Text fields may be null, while the sharing flag is a plain bool and always has a value.
/// </summary>
public sealed record UpdateProfileRequest(
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("nickname")] string? Nickname,
    [property: JsonPropertyName("phoneNumber")] string? PhoneNumber,
    [property: JsonPropertyName("address")] string? Address,
    [property: JsonPropertyName("contactEmail")] string? ContactEmail,
    [property: JsonPropertyName("shareContactInfoWithMembers")] bool ShareContactInfoWithMembers);

/// <summary>
/// Has no members, so no reply fields are read.
/// </summary>
public sealed record UpdateProfileResponse;
