/*
 * Runs two users on the same data, each with its own app and conversations view model, to check
 * direct messaging and room creation. One user starts a direct conversation; the other sees it,
 * reads it and replies; then a member with a leader title creates a named room. Conversations and
 * messages reach the other side asynchronously, so every cross-user check waits with Until.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Communication;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.TestApp;

namespace Zentevio.Tests.Jobs;

public class MessagesTests
{
    [Fact]
    public async Task A_direct_message_is_started_read_and_replied_to_and_a_leader_creates_a_room()
    {
        using var app = await TestApp.WithBackendAsync();
        var anna = await FunctionsJobTests.OpenGroupAsync(app, "anna@example.dk", new Member { Name = "Anna" });
        using var other = new TestApp(app);
        var bo = await FunctionsJobTests.OpenGroupAsync(other, "bo@example.dk", new Member { Name = "Bo", Title = "leader" });
        using var annas = app.Get<ConversationsViewModel>();
        using var bos = other.Get<ConversationsViewModel>();
        await Until(() => annas.Session.Members.Count == 2 && bos.Session.Members.Count == 2);
        // A plain member cannot create rooms, while the one with the leader title can.
        Assert.Equal((false, true), (annas.CanCreateRoom, bos.CanCreateRoom));

        // Starting a conversation only sets the compose recipient; the first send creates the
        // conversation, selects it and clears the recipient, as the checks below show.
        annas.StartConversationCommand.Execute(annas.Session.Members.Single(m => m.Uid == bo));
        Assert.Equal("Bo", annas.ComposeRecipient!.Name);
        // The trailing space is trimmed, as the other side's LastMessageText shows.
        await annas.SendMessageCommand.ExecuteAsync("Hej Bo ");
        Assert.Null(annas.ErrorMessage);
        // Direct conversation ids come from Conversation.ComputeId over the two uids, so starting
        // again later maps to the same id.
        Assert.Equal(Conversation.ComputeId(anna, bo), annas.SelectedConversation!.Id);
        Assert.Null(annas.ComposeRecipient);

        await Until(() => bos.Conversations.Count == 1);
        var direct = bos.Conversations[0];
        Assert.Equal(("Anna", "Hej Bo"), (bos.DisplayName(direct), direct.LastMessageText));
        bos.SelectedConversation = direct;
        await Until(() => bos.Messages.Count == 1);
        await bos.SendMessageCommand.ExecuteAsync("Hej Anna");
        await Until(() => annas.Messages.Count == 2);
        Assert.Equal(["Anna: Hej Bo", "Bo: Hej Anna"], annas.Messages.Select(m => $"{m.AuthorName}: {m.Text}"));

        // Starting a message to Bo again opens the same conversation.
        await Until(() => annas.Conversations.Count == 1);
        annas.SelectedConversation = null;
        // Because the conversation already exists, starting again selects it by id instead of
        // creating a second one.
        annas.StartConversationCommand.Execute(annas.Session.Members.Single(m => m.Uid == bo));
        Assert.Equal(direct.Id, annas.SelectedConversation?.Id);

        // The room name is trimmed, and the creator joins the participants beside the one uid
        // passed in.
        await bos.CreateRoomCommand.ExecuteAsync(new NewRoomInput(" Trænere ", [anna]));
        Assert.Equal("Trænere", bos.DisplayName(bos.SelectedConversation!));
        await Until(() => annas.Conversations.Count == 2);
        var room = annas.Conversations.Single(c => c.IsRoom);
        Assert.Equal(new[] { anna, bo }.Order(), room.ParticipantIds.Order());
        Assert.Equal("Trænere", annas.DisplayName(room));
    }
}
