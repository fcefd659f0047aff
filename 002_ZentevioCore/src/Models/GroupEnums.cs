/*
 * Enums for a group's category and plan, each converted by Firestore through the
 * FirestoreEnumNameConverter named in its attribute.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<GroupCategory>))]
public enum GroupCategory
{
    sportsClub,
    other,
}

[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<GroupPlan>))]
public enum GroupPlan
{
    free,
    start,
    klub,
    forening,
    storForening,
}
