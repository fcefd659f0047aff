using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Communication;

/// <summary>
/// The signed-in user's conversations in the group: direct messages and named rooms. Messages are
/// sent through the backend, which also creates a direct conversation on its first message.
/// </summary>
public partial class ConversationsViewModel : ObservableObject, IDisposable
{
    private const int PreviewLength = 100;

    private readonly IFirestoreService _firestore;
    private readonly IFunctionsService _functions;
    private readonly IAuthService _authService;
    private IDisposable? _conversationsListener;
    private string? _conversationsGroupId;
    private IDisposable? _messagesListener;

    public GroupSessionStore Session { get; }

    public ConversationsViewModel(IFirestoreService firestore, IFunctionsService functions, IAuthService authService, GroupSessionStore session)
    {
        _firestore = firestore;
        _functions = functions;
        _authService = authService;
        Session = session;
        Session.PropertyChanged += Session_PropertyChanged;
        TryStartListener();
    }

    /// <summary>Empty when signed out.</summary>
    public string CurrentUserId => _authService.CurrentUser?.Uid ?? string.Empty;

    private GroupPermissions Permissions => GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);

    /// <summary>Club moderators and the coaches and team leaders of any team may open rooms.</summary>
    public bool CanCreateRoom => Permissions.IsModeratorOnAnyTeam;

    /// <summary>Latest activity first.</summary>
    [ObservableProperty]
    private IReadOnlyList<Conversation> _conversations = [];

    [ObservableProperty]
    private Conversation? _selectedConversation;

    /// <summary>The member a new direct message goes to, until its first message creates the conversation.</summary>
    [ObservableProperty]
    private Member? _composeRecipient;

    /// <summary>The selected conversation's messages, oldest first.</summary>
    [ObservableProperty]
    private IReadOnlyList<DirectMessage> _messages = [];

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>A room's name, else the name of the other participant as a member of the group.</summary>
    public string DisplayName(Conversation conversation)
    {
        if (conversation.IsRoom)
        {
            return conversation.Name!;
        }
        var other = conversation.OtherParticipantId(CurrentUserId);
        return Session.Members.FirstOrDefault(m => m.Uid == other || m.UserId == other)?.Name ?? "Ukendt medlem";
    }

    private void Session_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(GroupSessionStore.Members) or nameof(GroupSessionStore.Group))
        {
            TryStartListener();
            OnPropertyChanged(nameof(CanCreateRoom));
        }
    }

    /// <summary>Started once per group, as soon as there is a group and a signed-in user.</summary>
    private void TryStartListener()
    {
        if (Session.Group is not { } group || group.Id == _conversationsGroupId || _authService.CurrentUser?.Uid is not { } uid)
        {
            return;
        }
        // Another group's conversations replace the previous group's.
        _conversationsListener?.Dispose();
        _conversationsGroupId = group.Id;
        _conversationsListener = _firestore.ListenCollectionWhereArrayContains<Conversation>(
            $"groups/{group.Id}/conversations", "participantIds", uid,
            conversations => Conversations = conversations
                .OrderByDescending(c => c.LastMessageAt ?? c.CreatedAt)
                .ToList(),
            error => ErrorMessage = error.Message);
    }

    partial void OnSelectedConversationChanged(Conversation? value)
    {
        // The old thread's listener goes first, so a late snapshot cannot fill the new thread.
        _messagesListener?.Dispose();
        _messagesListener = null;
        Messages = [];
        if (value is null || Session.Group is not { } group)
        {
            return;
        }
        ComposeRecipient = null;
        _messagesListener = _firestore.ListenCollection<DirectMessage>(
            $"groups/{group.Id}/conversations/{value.Id}/messages",
            messages => Messages = messages.OrderBy(m => m.CreatedAt).ToList(),
            error => ErrorMessage = error.Message);
    }

    /// <summary>Opens the direct conversation with the member, or prepares a new one for the first message.</summary>
    [RelayCommand]
    private void StartConversation(Member member)
    {
        var id = Conversation.ComputeId(CurrentUserId, member.Uid);
        if (Conversations.FirstOrDefault(c => c.Id == id) is { } existing)
        {
            SelectedConversation = existing;
            return;
        }
        SelectedConversation = null;
        ComposeRecipient = member;
        Messages = [];
    }

    [RelayCommand]
    private async Task SendMessageAsync(string text)
    {
        var group = Session.Group;
        var uid = _authService.CurrentUser?.Uid;
        if (group is null || uid is null || string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        var recipient = SelectedConversation is null ? ComposeRecipient : null;
        string conversationId;
        List<string> participantIds;
        if (SelectedConversation is { } selected)
        {
            (conversationId, participantIds) = (selected.Id, selected.ParticipantIds);
        }
        else if (recipient is not null)
        {
            (conversationId, participantIds) = (Conversation.ComputeId(uid, recipient.Uid), new List<string> { uid, recipient.Uid });
        }
        else
        {
            return;
        }
        text = text.Trim();
        var preview = text.Length > PreviewLength ? text[..PreviewLength] + "…" : text;
        await MutateAsync(() => _functions.CallAsync<SendConversationMessageRequest, SendConversationMessageResponse>(
            "sendConversationMessage",
            new SendConversationMessageRequest(group.Id, conversationId, Guid.NewGuid().ToString("N"), participantIds,
                Permissions.CurrentMember?.Name ?? string.Empty, text, preview, [])));
        // The first message created the conversation: open it at once rather than wait for the list.
        if (ErrorMessage is null && recipient is not null)
        {
            SelectedConversation = Conversations.FirstOrDefault(c => c.Id == conversationId)
                ?? new Conversation { Id = conversationId, ParticipantIds = participantIds };
        }
    }

    [RelayCommand]
    private async Task CreateRoomAsync(NewRoomInput input)
    {
        var group = Session.Group;
        if (group is null || !CanCreateRoom || string.IsNullOrWhiteSpace(input.Name) || input.ParticipantIds.Count == 0)
        {
            return;
        }
        var name = input.Name.Trim();
        CreateConversationRoomResponse? room = null;
        await MutateAsync(async () => room = await _functions.CallAsync<CreateConversationRoomRequest, CreateConversationRoomResponse>(
            "createConversationRoom", new CreateConversationRoomRequest(group.Id, name, input.ParticipantIds)));
        if (room is not null)
        {
            SelectedConversation = new Conversation { Id = room.ConversationId, Name = name, ParticipantIds = room.ParticipantIds };
        }
    }

    /// <summary>Clears the previous error first; any exception becomes ErrorMessage and is never rethrown.</summary>
    private async Task MutateAsync(Func<Task> action)
    {
        ErrorMessage = null;
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    public void Dispose()
    {
        Session.PropertyChanged -= Session_PropertyChanged;
        _conversationsListener?.Dispose();
        _messagesListener?.Dispose();
    }
}
