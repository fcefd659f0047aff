// Stand-in for the DocumentSnapshot and QuerySnapshot classes of the Google.Cloud.Firestore package.
using System.Collections;

namespace Google.Cloud.Firestore;

/// <summary>A document as it stood when read; the stored fields it holds are never changed.</summary>
public sealed class DocumentSnapshot
{
    private readonly StoredDocument? _stored;

    internal DocumentSnapshot(DocumentReference reference, StoredDocument? stored)
    {
        Reference = reference;
        _stored = stored;
    }

    public DocumentReference Reference { get; }

    public FirestoreDb Database => Reference.Database;

    public string Id => Reference.Id;

    public bool Exists => _stored is not null;

    public Timestamp? CreateTime => _stored?.CreateTime;

    public Timestamp? UpdateTime => _stored?.UpdateTime;

    internal string Signature => _stored is null ? "-" : $"{Id}@{_stored.Version}";

    /// <summary>A new object built from the fields, its [FirestoreDocumentId] property set to the id; default for a missing document.</summary>
    public T ConvertTo<T>() => _stored is null ? default! : (T)ValueMapping.FromStored(_stored.Fields, typeof(T), Id)!;

    /// <summary>A copy of the fields; null for a missing document.</summary>
    public Dictionary<string, object>? ToDictionary() => (Dictionary<string, object>?)ValueMapping.Plain(_stored?.Fields);

    /// <summary>The value at a dot-separated field path; throws when the field is missing.</summary>
    public T GetValue<T>(string path) =>
        TryGetValue<T>(path, out var value) ? value : throw new InvalidOperationException($"Field {path} not found in document {Reference.Path}");

    public bool TryGetValue<T>(string path, out T value)
    {
        if (_stored is not null && ValueMapping.TryGetField(_stored.Fields, path, out var field))
        {
            value = (T)ValueMapping.FromStored(field, typeof(T))!;
            return true;
        }
        value = default!;
        return false;
    }

    public bool ContainsField(string path) => _stored is not null && ValueMapping.TryGetField(_stored.Fields, path, out _);
}

/// <summary>A query's result, in document-id order.</summary>
public sealed class QuerySnapshot : IReadOnlyList<DocumentSnapshot>
{
    internal QuerySnapshot(Query query, List<DocumentSnapshot> documents)
    {
        Query = query;
        Documents = documents.AsReadOnly();
    }

    public Query Query { get; }

    public IReadOnlyList<DocumentSnapshot> Documents { get; }

    public int Count => Documents.Count;

    public DocumentSnapshot this[int index] => Documents[index];

    internal string Signature => string.Join(",", Documents.Select(d => d.Signature));

    public IEnumerator<DocumentSnapshot> GetEnumerator() => Documents.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
