// Stands in for the project's Cloud Functions: the group and role checks several function areas share.
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

/// <summary>
/// Who may act in a group, by Core's own rules on <see cref="Member"/> (the same ones the app's screens use to
/// show or hide the actions), so the server refuses exactly what the app does not offer.
/// </summary>
public static class GroupAccess
{
    /// <summary>The caller's member document if they moderate the team (or the club, when teamId is null or empty).</summary>
    public static async Task<Member> RequireModeratorAsync(this CallContext context, string groupId, string? teamId, string action)
    {
        var member = await context.RequireMemberAsync(groupId);
        return (string.IsNullOrEmpty(teamId) ? member.IsModerator : member.IsModeratorOnTeam(teamId))
            ? member
            : throw CallableException.Denied(action);
    }

    /// <summary>The caller's member document if they manage money on the team (or the club, when teamId is null or empty).</summary>
    public static async Task<Member> RequireFinanceManagerAsync(this CallContext context, string groupId, string? teamId, string action)
    {
        var member = await context.RequireMemberAsync(groupId);
        return (string.IsNullOrEmpty(teamId) ? member.IsFinanceManager : member.IsFinanceManagerOnTeam(teamId))
            ? member
            : throw CallableException.Denied(action);
    }

    /// <summary>True when the member is the caller or one of the caller's wards (guardian or linked account).</summary>
    public static bool ActsFor(this CallContext context, Member member) =>
        member.Uid == context.Uid || member.UserId == context.Uid || member.LinkedUserId == context.Uid
        || (member.GuardianUserIds ?? []).Contains(context.Uid);
}
