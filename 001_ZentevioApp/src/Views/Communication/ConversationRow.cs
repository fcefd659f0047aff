/*
 * Pairs a conversation with its display name and gives rooms a fixed suffix.
 */
using Zentevio.Core.Models;

namespace Zentevio.App.Views.Communication;

public sealed record ConversationRow(Conversation Conversation, string DisplayName)
{
    public string RoomSuffix => Conversation.IsRoom ? " · Rum" : string.Empty;
}
