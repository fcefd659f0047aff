using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Administration;

/// <summary>
/// Requests to join the group (groups/{gid}/joinRequests/{uid}). Moderators see them and approve or
/// reject each; approval makes the requester a member. Others see none.
/// </summary>
public partial class AdministrationViewModel : ObservableObject, IDisposable
{
    private readonly IFirestoreService _firestore;
    private readonly IAuthService _authService;
    private readonly GroupSessionStore _session;
    private IDisposable? _joinRequestsListener;
    private string? _joinRequestsGroupId;

    public AdministrationViewModel(IFirestoreService firestore, IAuthService authService, GroupSessionStore session)
    {
        _firestore = firestore;
        _authService = authService;
        _session = session;
        _session.PropertyChanged += Session_PropertyChanged;
        TryStartListener();
    }

    private GroupPermissions Permissions => GroupPermissions.For(_session.Members, _authService.CurrentUser?.Uid);

    /// <summary>Club moderators and the coaches and team leaders of any team.</summary>
    public bool IsModerator => Permissions.IsModeratorOnAnyTeam;

    /// <summary>Oldest first; empty for anyone but a moderator.</summary>
    [ObservableProperty]
    private IReadOnlyList<JoinRequest> _joinRequests = [];

    [ObservableProperty]
    private string? _errorMessage;

    private void Session_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(GroupSessionStore.Members) or nameof(GroupSessionStore.Group))
        {
            TryStartListener();
            OnPropertyChanged(nameof(IsModerator));
        }
    }

    /// <summary>Started once per group, when the group is known and the user moderates in it.</summary>
    private void TryStartListener()
    {
        if (_session.Group is not { } group)
        {
            return;
        }
        // Another group drops the previous group's listener and requests.
        if (group.Id != _joinRequestsGroupId)
        {
            _joinRequestsListener?.Dispose();
            _joinRequestsListener = null;
            JoinRequests = [];
            _joinRequestsGroupId = group.Id;
        }
        if (_joinRequestsListener is not null || !IsModerator)
        {
            return;
        }
        _joinRequestsListener = _firestore.ListenCollection<JoinRequest>(
            $"groups/{group.Id}/joinRequests",
            requests => JoinRequests = requests.OrderBy(r => r.RequestedAt).ToList(),
            error => ErrorMessage = error.Message);
    }

    /// <summary>
    /// Writes the requester's member document (its id is their uid), makes the group their active one so
    /// their next start opens it, then removes the request.
    /// </summary>
    [RelayCommand]
    private Task ApproveJoinRequestAsync(JoinRequest request)
    {
        var group = _session.Group;
        if (group is null || !IsModerator)
        {
            return Task.CompletedTask;
        }
        var member = new Member
        {
            Name = request.UserName,
            UserId = request.UserId,
            AvatarUrl = request.AvatarUrl,
            JoinedAt = Timestamp.FromDateTime(DateTime.UtcNow),
        };
        return MutateAsync(async () =>
        {
            await _firestore.SetDocumentAsync($"groups/{group.Id}/members/{request.UserId}", member);
            await _firestore.UpdateAsync($"users/{request.UserId}", new Dictionary<string, object?> { ["activeGroupId"] = group.Id });
            await _firestore.DeleteDocumentAsync($"groups/{group.Id}/joinRequests/{request.Id}");
        });
    }

    [RelayCommand]
    private Task RejectJoinRequestAsync(JoinRequest request)
    {
        var group = _session.Group;
        if (group is null || !IsModerator)
        {
            return Task.CompletedTask;
        }
        return MutateAsync(() => _firestore.DeleteDocumentAsync($"groups/{group.Id}/joinRequests/{request.Id}"));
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
        _session.PropertyChanged -= Session_PropertyChanged;
        _joinRequestsListener?.Dispose();
    }
}
