using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;

namespace Zentevio.Core.ViewModels.Onboarding;

/// <summary>
/// Public groups, searchable by name; a user asks to join one with a request its moderators answer.
/// </summary>
public partial class BrowsePublicGroupsViewModel : ObservableObject
{
    private readonly IFirestoreService _firestore;
    private readonly IAuthService _authService;

    private IReadOnlyList<Group> _publicGroups = [];

    public BrowsePublicGroupsViewModel(IFirestoreService firestore, IAuthService authService)
    {
        _firestore = firestore;
        _authService = authService;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredGroups))]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string? _successMessage;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// The loaded public groups whose name contains the search text, case ignored, ordered by name.
    /// </summary>
    public IReadOnlyList<Group> FilteredGroups => _publicGroups
        .Where(g => g.Name.Contains(SearchText.Trim(), StringComparison.OrdinalIgnoreCase))
        .OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    [RelayCommand]
    private async Task RefreshAsync()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // Only public groups are asked for, so other groups (and their invite codes) never reach
            // this device. The first snapshot is the current list; the listener ends with it.
            var loaded = new TaskCompletionSource<IReadOnlyList<Group>>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (_firestore.ListenCollectionWhereEqualTo<Group>(
                       "groups", "isPublic", true, groups => loaded.TrySetResult(groups), error => loaded.TrySetException(error)))
            {
                _publicGroups = await loaded.Task;
            }
            OnPropertyChanged(nameof(FilteredGroups));
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task RequestToJoinAsync(Group group)
    {
        var uid = _authService.CurrentUser?.Uid;
        if (IsBusy || uid == null)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        SuccessMessage = null;
        try
        {
            // The request copies the group's and the user's names as they are now. Its id is the
            // user's uid, so asking again replaces the request instead of adding one.
            var user = await _firestore.GetDocumentAsync<AppUser>($"users/{uid}");
            await _firestore.SetDocumentAsync($"groups/{group.Id}/joinRequests/{uid}", new JoinRequest
            {
                GroupId = group.Id,
                GroupName = group.Name,
                UserId = uid,
                UserName = user?.Name ?? string.Empty,
                AvatarUrl = user?.AvatarUrl,
                RequestedAt = Timestamp.FromDateTime(DateTime.UtcNow),
            });
            SuccessMessage = $"Anmodning sendt til {group.Name}.";
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
