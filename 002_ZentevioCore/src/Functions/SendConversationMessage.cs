/*
 * Request and response records for sending a message into a conversation; the response carries no
 * data.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Zentevio.Core.Functions;

/// <summary>
/// The caller supplies the message id, participants, author name and a PreviewText separate from
/// Text. Attachments is a list of object, so the serializer decides each element's shape from its
/// runtime type.
/// </summary>
public sealed record SendConversationMessageRequest(
    [property: JsonPropertyName("groupId")] string GroupId,
    [property: JsonPropertyName("conversationId")] string ConversationId,
    [property: JsonPropertyName("messageId")] string MessageId,
    [property: JsonPropertyName("participantIds")] List<string> ParticipantIds,
    [property: JsonPropertyName("authorName")] string AuthorName,
    [property: JsonPropertyName("text")] string Text,
    [property: JsonPropertyName("previewText")] string PreviewText,
    [property: JsonPropertyName("attachments")] List<object> Attachments
);

public sealed record SendConversationMessageResponse();
