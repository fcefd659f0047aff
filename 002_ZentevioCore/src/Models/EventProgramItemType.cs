using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// The types a program item can take.
/// </summary>
[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<EventProgramItemType>))]
public enum EventProgramItemType
{
    GENERAL,
    MEETING,
    MEAL,
    TRANSPORT,
    ACTIVITY,
    MATCH,
    BREAK,
    CEREMONY,
    SOCIAL,
    OTHER,
}
