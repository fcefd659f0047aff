/*
 * View model for listing a group's teams and letting admins create, rename and delete them. Reads
 * come from the shared GroupSessionStore, and writes go to Firestore paths under the session's
 * group. Rename and delete act on SelectedTeam, so a team must be selected first. Every write runs
 * through MutateAsync, which turns failures into ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Teams;

/// <summary>
/// Admins create, rename, and delete teams. Members only see the list.
/// Deleting a team also un-assigns it from its members and activities.
/// </summary>
public partial class TeamsViewModel : ObservableObject
{
    private readonly IFirestoreService _firestore;
    private readonly IAuthService _authService;

    public GroupSessionStore Session { get; }

    public TeamsViewModel(IFirestoreService firestore, IAuthService authService, GroupSessionStore session)
    {
        _firestore = firestore;
        _authService = authService;
        Session = session;
    }

    /// <summary>
    /// Recomputed on each read from the current members and the signed-in uid, which is null when
    /// no one is signed in.
    /// </summary>
    public GroupPermissions Permissions
        => GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);

    public bool IsAdmin => Permissions.IsAdmin;

    /// <summary>
    /// Builds a new list on each read, ordered case-insensitively, so "alpha" sorts before "Beta".
    /// </summary>
    public IReadOnlyList<Team> SortedTeams
        => Session.Teams.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Counts both legacy and membership-based assignments, and returns 0 for an unknown id.
    /// </summary>
    public int MemberCount(string teamId)
        => Session.Members.Count(m => m.AllTeamIds.Contains(teamId));

    [ObservableProperty]
    private Team? _selectedTeam;

    [ObservableProperty]
    private string? _errorMessage;

    [RelayCommand]
    private Task CreateTeamAsync(string name)
    {
        var group = Session.Group;
        // Returns without writing or touching ErrorMessage; a name like "  Ops " is later stored
        // as "Ops".
        if (group == null || !IsAdmin || string.IsNullOrWhiteSpace(name))
        {
            return Task.CompletedTask;
        }

        var team = new Team
        {
            GroupId = group.Id,
            Name = name.Trim(),
            CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow)
        };

        return MutateAsync(() => _firestore.AddDocumentAsync($"groups/{group.Id}/teams", team));
    }

    [RelayCommand]
    private Task RenameTeamAsync(string name)
    {
        var group = Session.Group;
        var team = SelectedTeam;
        if (team == null || group == null || !IsAdmin || string.IsNullOrWhiteSpace(name))
        {
            return Task.CompletedTask;
        }

        // Sends only the trimmed name field for the selected team's document.
        return MutateAsync(() => _firestore.UpdateAsync(
            $"groups/{group.Id}/teams/{team.Id}",
            new Dictionary<string, object?> { ["name"] = name.Trim() }));
    }

    [RelayCommand]
    private async Task DeleteTeamAsync()
    {
        var group = Session.Group;
        var team = SelectedTeam;
        if (team == null || group == null || !IsAdmin)
        {
            return;
        }

        await MutateAsync(async () =>
        {
            // Removes the teamId field outright rather than setting it to null.
            var detach = new Dictionary<string, object?> { ["teamId"] = FieldValue.Delete };

            // Members on the team through the legacy TeamId or a team membership let go of both;
            // their other memberships are written back.
            foreach (var member in Session.Members.Where(m => m.AllTeamIds.Contains(team.Id)))
            {
                // Starts from detach only when the legacy TeamId matches; otherwise only
                // teamMemberships is sent. A null list is written as empty, and memberships [A, B]
                // with A deleted become [B].
                var fields = new Dictionary<string, object?>(member.TeamId == team.Id ? detach : [])
                {
                    ["teamMemberships"] = (member.TeamMemberships ?? []).Where(t => t.TeamId != team.Id).ToList(),
                };
                // Updates run one at a time, so the first failure skips the remaining updates and
                // the team deletion.
                await _firestore.UpdateAsync($"groups/{group.Id}/members/{member.Uid}", fields);
            }

            foreach (var activity in Session.Activities.Where(a => a.TeamId == team.Id))
            {
                await _firestore.UpdateAsync($"groups/{group.Id}/activities/{activity.Id}", detach);
            }

            // The team document is deleted last, after members and activities are detached.
            await _firestore.DeleteDocumentAsync($"groups/{group.Id}/teams/{team.Id}");
        });

        // Runs even when the mutation failed, because MutateAsync catches the exception.
        SelectedTeam = null;
    }

    private async Task MutateAsync(System.Func<Task> action)
    {
        // Clears any earlier error so a success leaves no stale message.
        ErrorMessage = null;
        try
        {
            await action();
        }
        catch (System.Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }
}
