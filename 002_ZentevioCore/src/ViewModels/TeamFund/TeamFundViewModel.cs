/*
 * Keeps the fine box of one team in the current group in sync and changes it through cloud
 * functions. Picking a team disposes the old Firestore listeners and subscribes to that team's
 * config, ledger entries and fines. Each listener callback is posted to the UI context and dropped
 * if the team has changed since. Permission flags are recomputed from Session.Members and the
 * signed-in uid on every read, so they are raised by hand after a switch. Dispose stops all
 * listeners.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.TeamFund;

public partial class TeamFundViewModel(
    IFirestoreService firestore,
    IFunctionsService functions,
    IAuthService auth,
    GroupSessionStore session
) : ObservableObject, IDisposable
{
    private readonly IFirestoreService _firestore = firestore;
    private readonly IFunctionsService _functions = functions;
    private readonly IAuthService _auth = auth;
    /// <summary>
    /// Captured at construction, so the view model should be created on the UI thread. With no
    /// current context, a plain SynchronizationContext posts callbacks to the thread pool instead.
    /// </summary>
    private readonly SynchronizationContext _uiContext = SynchronizationContext.Current ?? new();
    private readonly List<IDisposable> _listeners = [];
    // Counts team switches, so an update posted for the previous team is dropped when it runs late.
    private int _teamGeneration;
    public GroupSessionStore Session { get; } = session;
    public ObservableCollection<TeamFine> Fines { get; } = [];
    public ObservableCollection<TeamFundEntry> Entries { get; } = [];
    [ObservableProperty] private Team? selectedTeam;
    [ObservableProperty] private TeamFundConfig? config;
    [ObservableProperty] private TeamFine? selectedFine;
    [ObservableProperty] private string? errorMessage;
    [ObservableProperty] private bool hasLoadedConfig;
    [ObservableProperty] private bool isBusy;
    public GroupPermissions Permissions => GroupPermissions.For(Session.Members, _auth.CurrentUser?.Uid);
    /// <summary>
    /// Moderators and finance managers see every team. Others see their own teams plus the teams of
    /// members whose GuardianUserIds contain the signed-in uid. With no current member the list is
    /// empty, and the result is sorted by name ignoring case.
    /// </summary>
    public IReadOnlyList<Team> AccessibleTeams { get { var member = Permissions.CurrentMember; if (member == null) return Array.Empty<Team>(); if (member.IsModerator || member.IsFinanceManager) return Session.Teams.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).ToList(); var ids = new HashSet<string>(member.AllTeamIds); var uid = _auth.CurrentUser?.Uid; foreach (var child in Session.Members.Where(m => uid != null && (m.GuardianUserIds ?? []).Contains(uid))) ids.UnionWith(child.AllTeamIds); return Session.Teams.Where(t => ids.Contains(t.Id)).OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).ToList(); } }
    public IReadOnlyList<Member> TeamMembers => SelectedTeam == null ? [] : Session.Members.Where(m => m.AllTeamIds.Contains(SelectedTeam.Id)).OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ToList();
    public bool MayCreateFines => SelectedTeam != null && Permissions.IsModeratorOnTeam(SelectedTeam.Id);
    public bool MayManageMoney => SelectedTeam != null && Permissions.IsFinanceManagerOnTeam(SelectedTeam.Id);
    public bool MayConfigure => MayCreateFines || MayManageMoney;
    /// <summary>
    /// Only unpaid fines can be claimed, and only for a member the user is or is a guardian of.
    /// </summary>
    public bool MayClaimSelected => SelectedFine?.Status == "unpaid" && VisibleMemberIds().Contains(SelectedFine.MemberId);
    public bool MayConfirmSelected => SelectedFine?.Status is "unpaid" or "paymentClaimed" && MayManageMoney;
    public bool MayCancelSelected => SelectedFine?.Status is "unpaid" or "paymentClaimed" && MayCreateFines;
    /// <summary>
    /// Keeps the selected team while it is still accessible, otherwise falls back to the first team
    /// or null. Assigning a different team restarts the listeners through OnSelectedTeamChanged.
    /// </summary>
    public void RefreshTeams() { OnPropertyChanged(nameof(AccessibleTeams)); if (SelectedTeam == null || !AccessibleTeams.Any(t => t.Id == SelectedTeam.Id)) SelectedTeam = AccessibleTeams.FirstOrDefault(); OnPropertyChanged(nameof(TeamMembers)); }
    private void StartTeamListeners()
    {
        // The old listeners are stopped and the generation bumped before clearing, so a late post
        // from the previous team cannot refill the emptied collections.
        StopListeners(); _teamGeneration++; Config = null; HasLoadedConfig = false; Fines.Clear(); Entries.Clear(); SelectedFine = null;
        OnPropertyChanged(nameof(TeamMembers)); OnPropertyChanged(nameof(MayCreateFines)); OnPropertyChanged(nameof(MayManageMoney)); OnPropertyChanged(nameof(MayConfigure));
        if (SelectedTeam == null || Session.Group is not { } group) return;
        var path = $"groups/{group.Id}/teams/{SelectedTeam.Id}";
        // Config errors go through FailLoad, which also sets HasLoadedConfig, so the view leaves
        // its loading state even when the load fails.
        _listeners.Add(_firestore.ListenDocument<TeamFundConfig>($"{path}/fineBox/config", value => Dispatch(() => { Config = value; HasLoadedConfig = true; }), error => Dispatch(() => FailLoad(error))));
        // Each snapshot replaces the whole collection and keeps the newest 100 entries by
        // CreatedAt.
        _listeners.Add(_firestore.ListenCollection<TeamFundEntry>($"{path}/fineBoxEntries", values => Dispatch(() => Replace(Entries, values.OrderByDescending(x => x.CreatedAt).Take(100))), error => Dispatch(() => Fail(error))));
        // Users who may create fines or manage money watch all fines; cancelled fines are filtered
        // out client-side. Everyone else gets a where-in query on memberId limited to 30 visible
        // ids. With no visible members no listener is added and Fines stays empty.
        if (MayCreateFines || MayManageMoney) _listeners.Add(_firestore.ListenCollection<TeamFine>($"{path}/fineBoxFines", values => Dispatch(() => Replace(Fines, values.Where(x => x.Status != "cancelled").OrderByDescending(x => x.CreatedAt))), error => Dispatch(() => Fail(error))));
        else { var ids = VisibleMemberIds().Cast<object>().Take(30).ToList(); if (ids.Count > 0) _listeners.Add(_firestore.ListenCollectionWhereIn<TeamFine>($"{path}/fineBoxFines", "memberId", ids, values => Dispatch(() => Replace(Fines, values.Where(x => x.Status != "cancelled").OrderByDescending(x => x.CreatedAt))), error => Dispatch(() => Fail(error)))); }
    }
    /// <summary>
    /// GroupId and TeamId are evaluated while the payload is built, so a missing group or team
    /// throws InvalidOperationException before IsBusy is set or any function is called.
    /// </summary>
    public Task SetupAsync(bool enabled, long openingBalanceMinor, string boxId, string keeper) => CallAsync("setupTeamFineBox", new { groupId = GroupId, teamId = TeamId, enabled, openingBalanceMinor, boxId, keeper });
    public Task UpdateSettingsAsync(bool enabled, string boxId, string keeper) => CallAsync("updateTeamFineBoxSettings", new { groupId = GroupId, teamId = TeamId, enabled, boxId, keeper });
    public Task CreateFineAsync(string memberId, string reason, long amountMinor) => CallAsync("createTeamFine", new { groupId = GroupId, teamId = TeamId, memberId, reason, amountMinor });
    public Task RecordEntryAsync(string type, string note, long amountMinor) => CallAsync("recordTeamFineBoxEntry", new { groupId = GroupId, teamId = TeamId, type, note, amountMinor });
    public Task ClaimPaidAsync(string fineId) => CallAsync("claimTeamFinePaid", new { groupId = GroupId, teamId = TeamId, fineId });
    public Task ConfirmPaidAsync(string fineId) => CallAsync("confirmTeamFinePaid", new { groupId = GroupId, teamId = TeamId, fineId });
    public Task CancelFineAsync(string fineId) => CallAsync("cancelTeamFine", new { groupId = GroupId, teamId = TeamId, fineId });
    private string GroupId => Session.Group?.Id ?? throw new InvalidOperationException("Ingen gruppe valgt."); private string TeamId => SelectedTeam?.Id ?? throw new InvalidOperationException("Intet hold valgt.");
    /// <summary>
    /// The error message is recorded and the exception rethrown, so callers still see the failure.
    /// IsBusy resets in finally, and the returned dictionary is discarded.
    /// </summary>
    private async Task CallAsync<T>(string name, T payload) { ErrorMessage = null; IsBusy = true; try { await _functions.CallAsync<T, Dictionary<string, JsonElement>>(name, payload); } catch (Exception error) { ErrorMessage = error.Message; throw; } finally { IsBusy = false; } }
    /// <summary>
    /// Matches team members whose UserId or Uid equals the signed-in uid or whose guardians include
    /// it, and returns their Uid values. Returns an empty set when no one is signed in.
    /// </summary>
    private HashSet<string> VisibleMemberIds() { var uid = _auth.CurrentUser?.Uid; return TeamMembers.Where(m => uid != null && (m.UserId == uid || m.Uid == uid || (m.GuardianUserIds ?? []).Contains(uid))).Select(m => m.Uid!).ToHashSet(); }
    private void Fail(Exception error) => ErrorMessage = error.Message; private void FailLoad(Exception error) { ErrorMessage = error.Message; HasLoadedConfig = true; }
    /// <summary>
    /// The generation is read when a callback arrives and checked again on the UI thread. A post
    /// queued before StartTeamListeners bumps the counter therefore runs as a no-op.
    /// </summary>
    private void Dispatch(Action action) { var generation = _teamGeneration; _uiContext.Post(_ => { if (generation == _teamGeneration) action(); }, null); } private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> values) { target.Clear(); foreach (var value in values) target.Add(value); } partial void OnSelectedTeamChanged(Team? value) => StartTeamListeners();
    /// <summary>
    /// The list is cleared after disposing, so a second Dispose finds it empty and does nothing.
    /// </summary>
    private void StopListeners() { foreach (var listener in _listeners) listener.Dispose(); _listeners.Clear(); } public void Dispose() => StopListeners();
}
