/*
 * Adds one team document under the group handed to Initialize, then moves on to the GroupReady
 * page with that same group. Initialize must run first; until then the create command does
 * nothing. The add and the navigation run in order, so navigation happens only after the write
 * succeeds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;

namespace Zentevio.Core.ViewModels.Onboarding;

/// <summary>
/// The new club's first team, written by its creator (the group's admin) under groups/{gid}/teams.
/// </summary>
public partial class CreateFirstTeamViewModel : ObservableObject
{
    private readonly IFirestoreService _firestore;
    private readonly INavigationService _navigation;

    private Group? _group;

    public CreateFirstTeamViewModel(IFirestoreService firestore, INavigationService navigation)
    {
        _firestore = firestore;
        _navigation = navigation;
    }

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _ageGroup = string.Empty;

    [ObservableProperty]
    private string _level = string.Empty;

    public IReadOnlyList<TeamGenderMix> GenderMixOptions { get; } = Enum.GetValues<TeamGenderMix>();

    /// <summary>
    /// Null until one is picked; the team is then stored without a gender mix.
    /// </summary>
    [ObservableProperty]
    private TeamGenderMix? _selectedGenderMix;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// Without this call the group stays null and CreateAsync returns silently, with no error
    /// shown.
    /// </summary>
    public void Initialize(Group group) => _group = group;

    [RelayCommand]
    private async Task CreateAsync()
    {
        // Copied to a local so the null check, the collection path and the navigation all use the
        // same group.
        var group = _group;
        if (IsBusy || group == null)
        {
            return;
        }

        // A name of only spaces, such as "  ", trims to length 0 and is rejected before IsBusy is
        // set.
        var name = Name.Trim();
        if (name.Length == 0)
        {
            ErrorMessage = "Giv holdet et navn.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // A blank age group or level is stored as null rather than an empty string; other
            // values are trimmed, so " U12 " becomes "U12".
            var team = new Team
            {
                GroupId = group.Id,
                Name = name,
                AgeGroup = string.IsNullOrWhiteSpace(AgeGroup) ? null : AgeGroup.Trim(),
                Level = string.IsNullOrWhiteSpace(Level) ? null : Level.Trim(),
                GenderMix = SelectedGenderMix,
                CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
            };
            await _firestore.AddDocumentAsync($"groups/{group.Id}/teams", team);
            _navigation.NavigateTo(Routes.GroupReady, group);
        }
        catch (Exception ex)
        {
            // On failure the user stays on this page with the message shown and can try again.
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
