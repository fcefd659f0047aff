/*
 * Immutable records for the JSON bodies of group operations: creating a group, previewing and
 * joining one by invite code, and claiming a dependent. Each property is bound to an explicit JSON
 * name through System.Text.Json attributes, so renaming a C# property leaves the wire format
 * unchanged.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Zentevio.Core.Functions;

public sealed record CreateGroupRequest(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("category")] string Category,
    [property: JsonPropertyName("subtype")] string Subtype,
    [property: JsonPropertyName("creationToken")] string CreationToken,
    [property: JsonPropertyName("featureConfiguration")] Dictionary<string, string> FeatureConfiguration,
    [property: JsonPropertyName("isAdultsOnly")] bool IsAdultsOnly);

public sealed record CreateGroupResponse(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("inviteCode")] string InviteCode);

public sealed record PreviewGroupInviteRequest(
    [property: JsonPropertyName("inviteCode")] string InviteCode);

public sealed record PreviewGroupInviteResponse(
    [property: JsonPropertyName("group")] PreviewGroupInviteGroup Group);

/// <summary>
/// Appears nested under the "group" key of a preview response. LogoUrl maps to "logoURL", whose
/// casing differs from the property name.
/// </summary>
public sealed record PreviewGroupInviteGroup(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("category")] string Category,
    [property: JsonPropertyName("subtype")] string Subtype,
    [property: JsonPropertyName("accentColorHex")] string AccentColorHex,
    [property: JsonPropertyName("logoURL")] string LogoUrl);

public sealed record JoinGroupWithInviteCodeRequest(
    [property: JsonPropertyName("inviteCode")] string InviteCode,
    [property: JsonPropertyName("userName")] string UserName,
    [property: JsonPropertyName("userAvatarURL")] string UserAvatarUrl);

public sealed record JoinGroupWithInviteCodeResponse(
    [property: JsonPropertyName("groupId")] string GroupId);

public sealed record ClaimDependentRequest(
    [property: JsonPropertyName("code")] string Code);
