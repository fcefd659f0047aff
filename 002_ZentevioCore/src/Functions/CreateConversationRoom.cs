/*
 * Request and response records for creating a conversation room in a group, with participant ids
 * carried as a JSON array in both.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Zentevio.Core.Functions;

public sealed record CreateConversationRoomRequest(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("participantIds")] List<string> ParticipantIds
);

/// <summary>
/// The response returns a participantIds array alongside the new conversationId.
/// </summary>
public sealed record CreateConversationRoomResponse(
    [property: JsonPropertyName("conversationId")] string ConversationId,
    [property: JsonPropertyName("participantIds")] List<string> ParticipantIds
);
