// Stand-in for the FieldValue sentinels of the Google.Cloud.Firestore package.
namespace Google.Cloud.Firestore;

/// <summary>Sentinel values a write applies to the stored document instead of storing them.</summary>
public static class FieldValue
{
    /// <summary>Removes the field.</summary>
    public static object Delete { get; } = new DeleteSentinel();

    /// <summary>Appends each value the stored array lacks; a missing or non-array field becomes the array of these values.</summary>
    public static object ArrayUnion(params object[] values) => new ArrayUnionSentinel(values);

    internal sealed class DeleteSentinel;

    internal sealed record ArrayUnionSentinel(object[] Values);
}
