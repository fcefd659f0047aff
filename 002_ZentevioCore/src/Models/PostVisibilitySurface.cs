using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// Which surfaces a post shows up on (the group feed, an event's journal, or both).
/// </summary>
[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<PostVisibilitySurface>))]
public enum PostVisibilitySurface
{
    GROUP_FEED,
    EVENT_JOURNAL,
    BOTH,
}
