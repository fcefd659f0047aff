using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<TeamGenderMix>))]
public enum TeamGenderMix
{
    boys,
    girls,
    mixed,
}

/// <summary>
/// member is the zero value, so default(TeamRole) is member.
/// </summary>
[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<TeamRole>))]
public enum TeamRole
{
    member,
    coach,
    teamLeader,
    treasurer,
}
