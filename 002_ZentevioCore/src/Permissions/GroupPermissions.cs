using Zentevio.Core.Models;

namespace Zentevio.Core.Permissions;

/// <summary>
/// Thin accessor over a group's membership roles for the current user.
/// UI code reads these flags to show or hide actions; do not rely on this
/// for trust decisions — it only controls the UI surface.
/// </summary>
public readonly struct GroupPermissions
{
    public string? CurrentUserId { get; }
    public Member? CurrentMember { get; }

    public GroupPermissions(
        string? currentUserId,
        Member? currentMember)
    {
        CurrentUserId = currentUserId;
        CurrentMember = currentMember;
    }

    public static GroupPermissions For(
        IReadOnlyList<Member> members,
        string? currentUserId)
    {
        // A null user id skips the search, so every role flag reads false.
        var member = currentUserId is null
            ? null
            : members.FirstOrDefault(m => m.Uid == currentUserId);

        return new GroupPermissions(
            currentUserId,
            member);
    }

    /// <summary>
    /// Inert instance used before a session loads, so views can read permission
    /// flags without null-checking a store that has not started yet.
    /// </summary>
    public static GroupPermissions None { get; } = new(null, null);

    /// <summary>
    /// True when the current member is an admin.
    /// </summary>
    public bool IsAdmin => CurrentMember?.IsAdmin ?? false;

    /// <summary>
    /// True when the current member is a moderator.
    /// </summary>
    public bool IsModerator => CurrentMember?.IsModerator ?? false;

    /// <summary>
    /// True when the current member is moderator over the given team.
    /// </summary>
    public bool IsModeratorOnTeam(string teamId) =>
        CurrentMember?.IsModeratorOnTeam(teamId) ?? false;

    /// <summary>
    /// True when the current member is a moderator on at least one team.
    /// </summary>
    public bool IsModeratorOnAnyTeam => CurrentMember?.IsModeratorOnAnyTeam ?? false;

    /// <summary>
    /// True when the current member is a finance manager.
    /// </summary>
    public bool IsFinanceManager => CurrentMember?.IsFinanceManager ?? false;

    /// <summary>
    /// True when the current member is a finance manager for the given team.
    /// </summary>
    public bool IsFinanceManagerOnTeam(string teamId) =>
        CurrentMember?.IsFinanceManagerOnTeam(teamId) ?? false;
}
