// Stand-in for the Google.Cloud.Firestore package's value serializer (attributed types, converters, numeric coercion).
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Google.Cloud.Firestore;

/// <summary>
/// Turns caller values into stored values and back. Stored values are plain copies: null, string, bool,
/// long (every integer), double, Timestamp, List&lt;object?&gt; and Dictionary&lt;string, object?&gt;.
/// </summary>
internal static class ValueMapping
{
    private sealed record Field(string Name, PropertyInfo Property, bool IsDocumentId);

    private sealed record Converter(object Instance, MethodInfo To, MethodInfo From);

    private static readonly ConcurrentDictionary<Type, Field[]> Fields = new();
    private static readonly ConcurrentDictionary<Type, Converter?> Converters = new();

    /// <summary>
    /// A byte[] falls to the IEnumerable case and is stored as a list of integers, and a
    /// DocumentReference has no case and throws; the library stores the first as a bytes value and
    /// the second as a reference value.
    /// </summary>
    public static object? ToStored(object? value) => value switch
    {
        null => null,
        string or bool or Timestamp or FieldValue.DeleteSentinel => value,
        FieldValue.ArrayUnionSentinel union => new FieldValue.ArrayUnionSentinel(union.Values.Select(ToStored).ToArray()!),
        sbyte or byte or short or ushort or int or uint or long => Convert.ToInt64(value),
        ulong big => checked((long)big),
        float or double => Convert.ToDouble(value),
        DateTime dateTime => Timestamp.FromDateTime(dateTime),
        DateTimeOffset dateTimeOffset => Timestamp.FromDateTimeOffset(dateTimeOffset),
        _ when ConverterFor(value.GetType()) is { } converter => ToStored(Invoke(converter.To, converter.Instance, value)),
        Enum => Convert.ToInt64(value),
        IDictionary map => map.Keys.Cast<object>().ToDictionary(key => (string)key, key => ToStored(map[key])),
        IEnumerable list => list.Cast<object?>().Select(ToStored).ToList(),
        _ when IsMapped(value.GetType()) => FieldsOf(value.GetType()).Where(f => !f.IsDocumentId)
            .ToDictionary(f => f.Name, f => ToStored(f.Property.GetValue(value))),
        _ => throw new ArgumentException($"Unable to create converter for type {value.GetType().FullName}"),
    };

    /// <summary>The document data of a write: the value must map to a map of fields.</summary>
    public static Dictionary<string, object?> ToFields(object documentData) =>
        ToStored(documentData ?? throw new ArgumentNullException(nameof(documentData))) as Dictionary<string, object?>
        ?? throw new ArgumentException($"Type {documentData.GetType().FullName} cannot be written as a document.", nameof(documentData));

    /// <summary>Reads a stored value as <paramref name="type"/>; <paramref name="documentId"/> fills a top-level [FirestoreDocumentId].</summary>
    public static object? FromStored(object? value, Type type, string? documentId = null)
    {
        if (Nullable.GetUnderlyingType(type) is { } underlying)
        {
            return value is null ? null : FromStored(value, underlying);
        }
        if (type == typeof(object))
        {
            return Plain(value);
        }
        if (value is null)
        {
            return type.IsValueType ? throw new ArgumentException($"Unable to convert null value to {type.Name}") : null;
        }
        if (ConverterFor(type) is { } converter)
        {
            return Invoke(converter.From, converter.Instance, Plain(value));
        }
        switch (value)
        {
            case string or bool or Timestamp when type == value.GetType():
                return value;
            case Timestamp timestamp when type == typeof(DateTime):
                return timestamp.ToDateTime();
            case Timestamp timestamp when type == typeof(DateTimeOffset):
                return timestamp.ToDateTimeOffset();
            case long or double when type == typeof(double) || type == typeof(float):
                return Convert.ChangeType(value, type);
            // Integers never accept a double, as in Firestore.
            case long number when type.IsEnum:
                return Enum.ToObject(type, number);
            case long number when Type.GetTypeCode(type) is >= TypeCode.SByte and <= TypeCode.UInt64:
                return Convert.ChangeType(number, type);
            case List<object?> list when ElementType(type) is { } elementType:
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
                foreach (var item in list)
                {
                    items.Add(FromStored(item, elementType));
                }
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    items.CopyTo(array, 0);
                    return array;
                }
                return items;
            case Dictionary<string, object?> map when MapValueType(type) is { } valueType:
                var entries = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), valueType))!;
                foreach (var (key, entry) in map)
                {
                    entries[key] = FromStored(entry, valueType);
                }
                return entries;
            case Dictionary<string, object?> map when IsMapped(type):
                var result = Activator.CreateInstance(type, nonPublic: true)!;
                foreach (var field in FieldsOf(type))
                {
                    // Only a string property can take the id here, since a DocumentReference-typed
                    // property makes SetValue throw; the library fills a [FirestoreDocumentId]
                    // property of either type.
                    if (field.IsDocumentId)
                    {
                        if (documentId is not null)
                        {
                            field.Property.SetValue(result, documentId);
                        }
                    }
                    // A missing field leaves the property at its initializer; unknown fields are ignored.
                    else if (map.TryGetValue(field.Name, out var fieldValue))
                    {
                        field.Property.SetValue(result, FromStored(fieldValue, field.Property.PropertyType));
                    }
                }
                return result;
        }
        throw new ArgumentException($"Unable to convert value of type {value.GetType().Name} to {type.FullName}");
    }

    /// <summary>A deep copy with maps as Dictionary&lt;string, object&gt; and arrays as List&lt;object&gt;.</summary>
    public static object? Plain(object? value) => value switch
    {
        Dictionary<string, object?> map => map.ToDictionary(e => e.Key, e => Plain(e.Value)),
        List<object?> list => list.Select(Plain).ToList(),
        _ => value,
    };

    /// <summary>
    /// Firestore equality: integers and doubles compare by value (unless <paramref name="strict"/>, which tells
    /// 1 from 1.0), arrays and maps element by element.
    /// </summary>
    public static bool ValueEquals(object? left, object? right, bool strict = false) => (left, right) switch
    {
        (long a, long b) => a == b,
        (long or double, long or double) => (!strict || left.GetType() == right.GetType()) && Convert.ToDouble(left) == Convert.ToDouble(right),
        (List<object?> a, List<object?> b) => a.Count == b.Count && a.Zip(b).All(p => ValueEquals(p.First, p.Second, strict)),
        (Dictionary<string, object?> a, Dictionary<string, object?> b) =>
            a.Count == b.Count && a.All(e => b.TryGetValue(e.Key, out var other) && ValueEquals(e.Value, other, strict)),
        _ => Equals(left, right),
    };

    /// <summary>Looks up a dot-separated field path through nested maps.</summary>
    public static bool TryGetField(Dictionary<string, object?> fields, string path, out object? value)
    {
        value = fields;
        foreach (var segment in path.Split('.'))
        {
            if (value is not Dictionary<string, object?> map || !map.TryGetValue(segment, out value))
            {
                value = null;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Writes one field over what is stored: Delete removes it, ArrayUnion appends the values the stored
    /// array lacks, and with <paramref name="merge"/> a map merges into the stored map key by key.
    /// </summary>
    public static void Write(Dictionary<string, object?> fields, string key, object? value, bool merge)
    {
        fields.TryGetValue(key, out var stored);
        switch (value)
        {
            // An overwriting SetAsync also reaches this case, with merge false, and the field is
            // just dropped; the library rejects a Delete sentinel in a set without merge.
            case FieldValue.DeleteSentinel:
                fields.Remove(key);
                break;
            case FieldValue.ArrayUnionSentinel union:
                var list = stored is List<object?> storedList ? new List<object?>(storedList) : [];
                foreach (var item in union.Values)
                {
                    if (!list.Any(existing => ValueEquals(existing, item)))
                    {
                        list.Add(item);
                    }
                }
                fields[key] = list;
                break;
            case Dictionary<string, object?> map:
                // Stored maps are never changed in place, so a write copies the maps it descends into.
                var target = merge && stored is Dictionary<string, object?> storedMap ? new Dictionary<string, object?>(storedMap) : [];
                foreach (var (childKey, childValue) in map)
                {
                    Write(target, childKey, childValue, merge);
                }
                fields[key] = target;
                break;
            default:
                fields[key] = value;
                break;
        }
    }

    /// <summary>Writes a value at a dot-separated field path, creating the maps on the way.</summary>
    public static void WritePath(Dictionary<string, object?> fields, string[] path, object? value)
    {
        if (path.Length == 1)
        {
            Write(fields, path[0], value, merge: false);
            return;
        }
        fields.TryGetValue(path[0], out var child);
        if (value is FieldValue.DeleteSentinel && child is not Dictionary<string, object?>)
        {
            return;
        }
        var map = child is Dictionary<string, object?> childMap ? new Dictionary<string, object?>(childMap) : [];
        WritePath(map, path[1..], value);
        fields[path[0]] = map;
    }

    private static bool IsMapped(Type type) =>
        type.IsDefined(typeof(FirestoreDataAttribute), false)
        || (type.IsDefined(typeof(CompilerGeneratedAttribute), false) && type.Name.Contains("AnonymousType"));

    // Attributed types map their [FirestoreProperty] properties; anonymous types all their properties by name.
    private static Field[] FieldsOf(Type type) => Fields.GetOrAdd(type, t =>
        t.IsDefined(typeof(FirestoreDataAttribute), false)
            ? t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(p => p.GetCustomAttribute<FirestoreDocumentIdAttribute>() is not null
                    ? new Field(p.Name, p, true)
                    : p.GetCustomAttribute<FirestorePropertyAttribute>() is { } property ? new Field(property.Name ?? p.Name, p, false) : null)
                .OfType<Field>().ToArray()
            : t.GetProperties().Select(p => new Field(p.Name, p, false)).ToArray());

    private static Converter? ConverterFor(Type type) => Converters.GetOrAdd(type, t =>
    {
        if (t.GetCustomAttribute<FirestoreDataAttribute>()?.ConverterType is not { } converterType)
        {
            return null;
        }
        var contract = typeof(IFirestoreConverter<>).MakeGenericType(t);
        return new Converter(Activator.CreateInstance(converterType)!, contract.GetMethod("ToFirestore")!, contract.GetMethod("FromFirestore")!);
    });

    private static object? Invoke(MethodInfo method, object instance, object? argument) =>
        method.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, [argument], null);

    private static Type? ElementType(Type type) =>
        type.IsArray ? type.GetElementType()
        : type.IsGenericType && type.GetGenericTypeDefinition() is var definition
            && (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>)
                || definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>))
            ? type.GetGenericArguments()[0] : null;

    private static Type? MapValueType(Type type) =>
        type.IsGenericType && type.GetGenericTypeDefinition() is var definition
            && (definition == typeof(Dictionary<,>) || definition == typeof(IDictionary<,>) || definition == typeof(IReadOnlyDictionary<,>))
            && type.GetGenericArguments()[0] == typeof(string)
            ? type.GetGenericArguments()[1] : null;
}
