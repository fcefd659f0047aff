/*
 * Builds in-memory Member models and fixed UTC timestamps for the rule tests.
 */
using Google.Cloud.Firestore;
using Zentevio.Core.Models;

namespace Zentevio.Tests.Core;

/// <summary>Builders for the model fixtures the rule tests share.</summary>
internal static class Fixtures
{
    /// <summary>
    /// Sets Uid and UserId to the same value and turns each (team, role) pair into a
    /// TeamMembership, in the order given.
    /// </summary>
    public static Member Member(string uid = "u1", bool admin = false, string? title = null, string? teamId = null, params (string TeamId, TeamRole Role)[] teams) => new()
    {
        Uid = uid,
        UserId = uid,
        IsAdmin = admin,
        Title = title,
        TeamId = teamId,
        TeamMemberships = teams.Select(t => new TeamMembership { TeamId = t.TeamId, Role = t.Role }).ToList(),
    };

    /// <summary>
    /// Gives whole hours on one fixed UTC day, so tests can reason in hours alone.
    /// </summary>
    public static Timestamp Utc(int hour) => Timestamp.FromDateTime(new DateTime(2026, 6, 12, hour, 0, 0, DateTimeKind.Utc));
}
