using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Members;

/// <summary>A new child: the name as typed and an optional birth date.</summary>
public sealed record NewDependentInput(string Name, DateTimeOffset? BirthDate);

/// <summary>Takes the guardian (a user id) off the child (a dependent id).</summary>
public sealed record RemoveGuardianInput(string DependentId, string GuardianUserId);

/// <summary>One guardian of a child in the inspector; the page binds both by name.</summary>
public sealed record GuardianRow(string UserId, string DisplayName);

/// <summary>
/// The group's members: search and filters for everyone, titles and the admin flag for admins,
/// team moves and removal for moderators, and children for any guardian.
/// </summary>
public partial class MembersViewModel : ObservableObject
{
    private readonly IFirestoreService _firestore;
    private readonly IFunctionsService _functions;
    private readonly IAuthService _authService;

    public GroupSessionStore Session { get; }

    public MembersViewModel(IFirestoreService firestore, IFunctionsService functions, IAuthService authService, GroupSessionStore session)
    {
        _firestore = firestore;
        _functions = functions;
        _authService = authService;
        Session = session;
        Session.PropertyChanged += Session_PropertyChanged;
    }

    private GroupPermissions Permissions => GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);

    /// <summary>Moves members between teams and removes them.</summary>
    public bool CanManage => Permissions.IsModerator;

    /// <summary>Sets titles and the admin flag.</summary>
    public bool CanAdminister => Permissions.IsAdmin;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredMembers))]
    private string _searchText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredMembers))]
    private MemberRoleFilter _roleFilter;

    /// <summary>A team id; null shows every team.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredMembers))]
    private string? _teamFilter;

    [ObservableProperty]
    private Member? _selectedMember;

    [ObservableProperty]
    private IReadOnlyList<Member> _selectedMembers = [];

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>The members matching the search text, role and team, by name; a new list on each read.</summary>
    public IReadOnlyList<Member> FilteredMembers
    {
        get
        {
            var search = SearchText.Trim();
            // A guardian is anyone named on a child in this group, by account or member id.
            var guardians = Session.Members.SelectMany(m => m.GuardianUserIds ?? []).ToHashSet();
            return Session.Members
                .Where(m => search.Length == 0 || m.Name.Contains(search, StringComparison.OrdinalIgnoreCase))
                .Where(m => TeamFilter is null || m.AllTeamIds.Contains(TeamFilter))
                .Where(m => RoleFilter switch
                {
                    MemberRoleFilter.Admins => m.IsAdmin,
                    MemberRoleFilter.Moderators => m.IsModerator,
                    MemberRoleFilter.Guardians => guardians.Contains(m.Uid) || guardians.Contains(m.UserId),
                    MemberRoleFilter.Children => m.IsDependent,
                    _ => true,
                })
                .OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }

    private void Session_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GroupSessionStore.Members))
        {
            OnPropertyChanged(nameof(FilteredMembers));
        }
        // Both flags come from the current member, so they are raised by hand on every session change.
        OnPropertyChanged(nameof(CanManage));
        OnPropertyChanged(nameof(CanAdminister));
    }

    /// <summary>The child's guardians, each named after their member in this group when there is one.</summary>
    public IReadOnlyList<GuardianRow> GuardianDisplayNames(Member member) =>
        (member.GuardianUserIds ?? [])
            .Select(uid => new GuardianRow(uid,
                Session.Members.FirstOrDefault(m => m.UserId == uid || m.Uid == uid)?.Name ?? "Ukendt forælder"))
            .ToList();

    /// <summary>
    /// The children the signed-in user is a guardian of, in any group; empty when signed out. The page
    /// awaits this in an event handler, so a failed read becomes ErrorMessage and an empty list.
    /// </summary>
    public async Task<IReadOnlyList<Dependent>> MyDependentsAsync()
    {
        IReadOnlyList<Dependent> mine = [];
        if (_authService.CurrentUser?.Uid is { } uid)
        {
            await MutateAsync(async () =>
                mine = await _firestore.GetCollectionWhereArrayContains<Dependent>("dependents", "guardianUserIds", uid));
        }
        return mine;
    }

    [RelayCommand]
    private Task SetTitleAsync(string? title)
    {
        var group = Session.Group;
        var member = SelectedMember;
        if (group is null || member is null || !CanAdminister)
        {
            return Task.CompletedTask;
        }
        return MutateAsync(() => _firestore.UpdateAsync($"groups/{group.Id}/members/{member.Uid}",
            new Dictionary<string, object?> { ["title"] = title ?? FieldValue.Delete }));
    }

    [RelayCommand]
    private Task ToggleAdminAsync()
    {
        var group = Session.Group;
        var member = SelectedMember;
        if (group is null || member is null || !CanAdminister)
        {
            return Task.CompletedTask;
        }
        // The opposite of the selected snapshot, not of a fresh read.
        return MutateAsync(() => _firestore.UpdateAsync($"groups/{group.Id}/members/{member.Uid}",
            new Dictionary<string, object?> { ["isAdmin"] = !member.IsAdmin }));
    }

    [RelayCommand]
    private Task SetTeamAsync(string? teamId) =>
        SelectedMember is { } member ? SetTeamOfAsync([member], teamId) : Task.CompletedTask;

    [RelayCommand]
    private Task SetTeamForSelectionAsync(string? teamId) => SetTeamOfAsync(SelectedMembers, teamId);

    [RelayCommand]
    private async Task RemoveMemberAsync()
    {
        if (SelectedMember is { } member && await RemoveFromGroupAsync([member]))
        {
            SelectedMember = null;
        }
    }

    [RelayCommand]
    private async Task RemoveSelectionFromGroupAsync()
    {
        if (await RemoveFromGroupAsync(SelectedMembers))
        {
            SelectedMembers = [];
            SelectedMember = null;
        }
    }

    /// <summary>Creates a child with the signed-in user as guardian and enrols it in the group.</summary>
    [RelayCommand]
    private Task AddDependentAsync(NewDependentInput input) =>
        EnrollAsync(input.Name.Trim(), input.BirthDate?.ToUnixTimeMilliseconds(), null);

    /// <summary>Enrols one of the signed-in user's children from another group.</summary>
    [RelayCommand]
    private Task EnrollExistingDependentAsync(Dependent dependent) =>
        EnrollAsync(dependent.Name, dependent.BirthDate?.ToDateTimeOffset().ToUnixTimeMilliseconds(), dependent.Id);

    [RelayCommand]
    private Task RemoveGuardianAsync(RemoveGuardianInput input)
    {
        var group = Session.Group;
        if (group is null)
        {
            return Task.CompletedTask;
        }
        return MutateAsync(() => _functions.CallAsync<RemoveGuardianRequest, RemoveGuardianResponse>(
            "removeGuardian", new RemoveGuardianRequest(group.Id, input.DependentId, input.GuardianUserId)));
    }

    private Task EnrollAsync(string name, long? birthDateMillis, string? existingDependentId)
    {
        var group = Session.Group;
        if (group is null || string.IsNullOrWhiteSpace(name))
        {
            return Task.CompletedTask;
        }
        return MutateAsync(() => _functions.CallAsync<AddDependentToGroupRequest, AddDependentToGroupResponse>(
            "addDependentToGroup", new AddDependentToGroupRequest(group.Id, name, birthDateMillis, existingDependentId)));
    }

    private Task SetTeamOfAsync(IReadOnlyList<Member> members, string? teamId)
    {
        var group = Session.Group;
        if (group is null || !CanManage)
        {
            return Task.CompletedTask;
        }
        // The legacy single-team pointer the inspector shows; "no team" removes the field.
        var fields = new Dictionary<string, object?> { ["teamId"] = teamId ?? FieldValue.Delete };
        return MutateAsync(async () =>
        {
            foreach (var member in members)
            {
                await _firestore.UpdateAsync($"groups/{group.Id}/members/{member.Uid}", fields);
            }
        });
    }

    /// <summary>True when every member was removed; a plain member removes nothing.</summary>
    private async Task<bool> RemoveFromGroupAsync(IReadOnlyList<Member> members)
    {
        var group = Session.Group;
        if (group is null || !CanManage)
        {
            return false;
        }
        await MutateAsync(async () =>
        {
            foreach (var member in members)
            {
                await _firestore.DeleteDocumentAsync($"groups/{group.Id}/members/{member.Uid}");
            }
        });
        return ErrorMessage is null;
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
}
