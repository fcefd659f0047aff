// Stand-in for the converter interface and the enum-name converter of the Google.Cloud.Firestore package.
namespace Google.Cloud.Firestore;

public interface IFirestoreConverter<T>
{
    object ToFirestore(T value);
    T FromFirestore(object value);
}

/// <summary>Stores an enum as its exact member name; an unknown name fails on read.</summary>
public sealed class FirestoreEnumNameConverter<T> : IFirestoreConverter<T> where T : struct, Enum
{
    public object ToFirestore(T value) =>
        Enum.IsDefined(value)
            ? value.ToString()
            : throw new ArgumentException($"{typeof(T).Name} has no member with the value {value}.", nameof(value));

    public T FromFirestore(object value) =>
        value is string name && Enum.GetNames<T>().Contains(name)
            ? Enum.Parse<T>(name)
            : throw new ArgumentException($"'{value}' is not a member name of {typeof(T).Name}.", nameof(value));
}
