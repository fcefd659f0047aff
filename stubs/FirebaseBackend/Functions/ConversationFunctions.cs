// Stands in for the project's Cloud Functions: conversations and their messages.
using System.Text.Json;
using Google.Cloud.Firestore;
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

/// <summary>
/// Conversations live at groups/{g}/conversations (participantIds), their messages under …/{c}/messages. A room
/// is created with a name; a direct conversation is created by its first message, its id being
/// <see cref="Conversation.ComputeId"/> of the two members.
/// </summary>
public static class ConversationFunctions
{
    public static void Map(FunctionTable table)
    {
        table.Add("createConversationRoom", CreateRoomAsync);
        table.Add("sendConversationMessage", SendMessageAsync);
    }

    /// <summary>
    /// A named room with the chosen members and the caller; the same moderators the Messages screen offers it
    /// to may create one. Returns its id and participants.
    /// </summary>
    private static async Task<object?> CreateRoomAsync(CallContext context, JsonElement data)
    {
        var groupId = data.String("groupId");
        var caller = await context.RequireMemberAsync(groupId);
        if (!caller.IsModeratorOnAnyTeam)
        {
            throw CallableException.Denied("oprette rum");
        }
        var name = data.OptionalString("name") ?? throw CallableException.Invalid("Skriv et navn til rummet.");
        var participants = await RequireMembersAsync(context, groupId, [context.Uid, .. Strings(data, "participantIds")]);
        var room = await context.Db.Collection($"groups/{groupId}/conversations").AddAsync(new Conversation
        {
            Name = name,
            ParticipantIds = participants,
            CreatedBy = context.Uid,
            CreatedAt = CallContext.Now,
        });
        return new { conversationId = room.Id, participantIds = participants };
    }

    /// <summary>
    /// Writes the message under its id and sets the conversation's last message (preview text, author, time).
    /// Only a participant may write in an existing conversation; a new one must be a direct conversation
    /// between the caller and one other member, under their computed id.
    /// </summary>
    private static async Task<object?> SendMessageAsync(CallContext context, JsonElement data)
    {
        var groupId = data.String("groupId");
        var conversationId = data.String("conversationId");
        var caller = await context.RequireMemberAsync(groupId);
        var text = data.OptionalString("text") ?? throw CallableException.Invalid("Skriv en besked.");
        var path = $"groups/{groupId}/conversations/{conversationId}";

        var fields = new Dictionary<string, object?>
        {
            ["lastMessageText"] = data.OptionalString("previewText") ?? text,
            ["lastMessageAuthorId"] = context.Uid,
            ["lastMessageAt"] = CallContext.Now,
        };
        if (await context.GetAsync<Conversation>(path) is { } existing)
        {
            if (!existing.ParticipantIds.Contains(context.Uid))
            {
                throw CallableException.Denied("skrive i denne samtale");
            }
        }
        else
        {
            var participants = await RequireMembersAsync(context, groupId, [context.Uid, .. Strings(data, "participantIds")]);
            if (participants.Count != 2 || Conversation.ComputeId(participants[0], participants[1]) != conversationId)
            {
                throw CallableException.Invalid("En ny samtale skal være mellem dig og ét andet medlem.");
            }
            fields["participantIds"] = participants;
            fields["createdBy"] = context.Uid;
            fields["createdAt"] = CallContext.Now;
        }

        await context.Db.Document($"{path}/messages/{data.String("messageId")}").SetAsync(new DirectMessage
        {
            AuthorId = context.Uid,
            AuthorName = data.OptionalString("authorName") ?? caller.Name,
            Text = text,
            CreatedAt = CallContext.Now,
        });
        await context.Db.Document(path).SetAsync(fields, SetOptions.MergeAll);
        return new { };
    }

    private static List<string> Strings(JsonElement data, string name) =>
        data.Field(name) is { ValueKind: JsonValueKind.Array } array
            ? array.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString()! : throw CallableException.Invalid($"Feltet '{name}' skal være en liste af tekst.")).ToList()
            : throw CallableException.Invalid($"Feltet '{name}' mangler.");

    /// <summary>The distinct ids, each a member of the group.</summary>
    private static async Task<List<string>> RequireMembersAsync(CallContext context, string groupId, List<string> ids)
    {
        var distinct = ids.Distinct().ToList();
        foreach (var id in distinct)
        {
            await context.RequireAsync<Member>($"groups/{groupId}/members/{id}", "Et af de valgte medlemmer er ikke i gruppen.");
        }
        return distinct;
    }
}
