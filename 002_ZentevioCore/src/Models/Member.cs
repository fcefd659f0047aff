using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData]
public sealed class Member
{
    /// <summary>
    /// The document id, distinct from UserId; dependents have a Uid but no own account.
    /// </summary>
    [FirestoreDocumentId] public string Uid { get; set; } = string.Empty;

    [FirestoreProperty("name")] public string Name { get; set; } = string.Empty;

    [FirestoreProperty("userId")] public string UserId { get; set; } = string.Empty;

    [FirestoreProperty("avatarURL")] public string? AvatarUrl { get; set; }

    [FirestoreProperty("isAdmin")] public bool IsAdmin { get; set; }

    [FirestoreProperty("title")] public string? Title { get; set; }

    [FirestoreProperty("joinedAt")] public Timestamp JoinedAt { get; set; }

    // Legacy single-team pointer, superseded by TeamMemberships; still counted
    // in AllTeamIds.
    [FirestoreProperty("teamId")] public string? TeamId { get; set; }

    // If set, this member is a dependent (kid without own account) managed by one or more guardians.
    [FirestoreProperty("dependentId")] public string? DependentId { get; set; }

    // Guardians who can see and act on behalf of this dependent.
    [FirestoreProperty("guardianUserIds")] public List<string>? GuardianUserIds { get; set; }

    // If set, this dependent is linked to a real user account.
    [FirestoreProperty("linkedUserId")] public string? LinkedUserId { get; set; }

    // Team memberships — a member can belong to many teams at once.
    // Empty/null = club level only.
    [FirestoreProperty("teamMemberships")] public List<TeamMembership>? TeamMemberships { get; set; }

    // Club-wide moderator authority: admins and members titled leader.
    // Prefer IsModeratorOnTeam(teamId) for a single team.
    public bool IsModerator => IsAdmin || Title == "leader";

    // Per-team moderator — club-wide moderators plus the team's own coaches
    // and team leaders.
    public bool IsModeratorOnTeam(string teamId) =>
        IsModerator || (TeamMemberships ?? []).Any(m => m.TeamId == teamId
            && (m.Role == TeamRole.coach || m.Role == TeamRole.teamLeader));

    // True when the member moderates the club or coaches (or leads) at least
    // one team — for surfaces that don't pick a specific team (e.g. Admin).
    public bool IsModeratorOnAnyTeam => IsModerator || (TeamMemberships ?? [])
        .Any(m => m.Role == TeamRole.coach || m.Role == TeamRole.teamLeader);

    // Every team this member belongs to, legacy team pointer included.
    public IReadOnlySet<string> AllTeamIds
    {
        get
        {
            // Duplicate team ids collapse in the set, so a legacy TeamId repeated in
            // TeamMemberships is listed once.
            var ids = new HashSet<string>((TeamMemberships ?? []).Select(m => m.TeamId));
            // Null and empty legacy pointers are both treated as no team.
            if (!string.IsNullOrEmpty(TeamId))
            {
                ids.Add(TeamId);
            }

            return ids;
        }
    }

    // "Kasserer" — club-wide treasurer authority: admins and members titled
    // treasurer. Prefer IsFinanceManagerOnTeam(teamId) for a single team.
    public bool IsFinanceManager => IsAdmin || Title == "treasurer";

    // True when the member may manage money on the scope of this team: the
    // club-wide finance managers or the team's own treasurer.
    public bool IsFinanceManagerOnTeam(string teamId) =>
        IsFinanceManager || (TeamMemberships ?? [])
            .Any(m => m.TeamId == teamId && m.Role == TeamRole.treasurer);

    /// <summary>
    /// Takes the first letter of up to two space-separated words: "anna maria jensen" gives "AM".
    /// An empty or blank name gives an empty string.
    /// </summary>
    public string Initials => new string(Name
        .Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Take(2)
        .Select(part => part[0])
        .ToArray()).ToUpperInvariant();

    /// <summary>
    /// Only these four title strings map to labels; any other or null title shows nothing. Titles
    /// are compared case-sensitively.
    /// </summary>
    public string TitleDisplayName => Title switch
    {
        "treasurer" => "Kasserer",
        "coach" => "Træner",
        "teamLeader" => "Holdleder",
        "leader" => "Leder",
        _ => string.Empty
    };
    public Uri? AvatarUri => string.IsNullOrEmpty(AvatarUrl)
        ? null : Uri.TryCreate(AvatarUrl, UriKind.Absolute, out var uri) ? uri : null;
    /// <summary>
    /// An empty DependentId counts as not a dependent, same as null.
    /// </summary>
    public bool IsDependent => !string.IsNullOrEmpty(DependentId);
}
