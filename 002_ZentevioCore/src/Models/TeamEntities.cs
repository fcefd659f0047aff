/*
 * Firestore-mapped team models: enums for gender mix and role, a Team document, and a
 * TeamMembership that pairs a team id with a role.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<TeamGenderMix>))]
public enum TeamGenderMix
{
    boys,
    girls,
    mixed,
}

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<TeamRole>))]
public enum TeamRole
{
    member,
    coach,
    teamLeader,
    treasurer,
}

[FirestoreData]
public sealed class Team
{
    /// <summary>
    /// Filled from the document's id by FirestoreDocumentId rather than read from a stored field.
    /// </summary>
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Empty by default, so a new Team is tied to no group until this is set.
    /// </summary>
    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("name")] public string Name { get; set; } = string.Empty;

    // Colour for the team's marks; null falls back to the caller's colour.
    [FirestoreProperty("colorHex")] public string? ColorHex { get; set; }

    [FirestoreProperty("ageGroup")] public string? AgeGroup { get; set; }

    [FirestoreProperty("level")] public string? Level { get; set; }

    [FirestoreProperty("genderMix")] public TeamGenderMix? GenderMix { get; set; }

    /// <summary>
    /// Timestamp is a struct, so an unset value is the default Timestamp rather than null.
    /// </summary>
    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }
}

/// <summary>
/// Embedded inside Member.TeamMemberships, so it has no document id.
/// </summary>
[FirestoreData]
public sealed class TeamMembership
{
    [FirestoreProperty("teamId")] public string TeamId { get; set; } = string.Empty;

    /// <summary>
    /// Not nullable, so an unset role is TeamRole's default value, member.
    /// </summary>
    [FirestoreProperty("role")] public TeamRole Role { get; set; }
}
