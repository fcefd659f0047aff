// Stand-in for the mapping attributes of the Google.Cloud.Firestore package.
namespace Google.Cloud.Firestore;

/// <summary>Marks a class or enum as mapped to a Firestore document or value.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
public sealed class FirestoreDataAttribute : Attribute
{
    /// <summary>A converter type implementing <see cref="IFirestoreConverter{T}"/> for the attributed type.</summary>
    public Type? ConverterType { get; set; }
}

/// <summary>Maps a property to the named document field.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public sealed class FirestorePropertyAttribute : Attribute
{
    public FirestorePropertyAttribute()
    {
    }

    public FirestorePropertyAttribute(string name)
    {
        Name = name;
    }

    /// <summary>The field name; null means the member's own name.</summary>
    public string? Name { get; }
}

/// <summary>Receives the document id on read; never written as a field.</summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public sealed class FirestoreDocumentIdAttribute : Attribute
{
}
