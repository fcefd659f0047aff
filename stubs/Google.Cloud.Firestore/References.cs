// Stand-in for the DocumentReference, CollectionReference, Query, SetOptions, Precondition and WriteResult classes of the Google.Cloud.Firestore package.
using System.Collections;
using Grpc.Core;

namespace Google.Cloud.Firestore;

/// <summary>A document's location; the document need not exist.</summary>
public sealed class DocumentReference
{
    internal DocumentReference(FirestoreDb database, string relativePath)
    {
        Database = database;
        RelativePath = relativePath;
    }

    public FirestoreDb Database { get; }

    public string Id => RelativePath[(RelativePath.LastIndexOf('/') + 1)..];

    /// <summary>The full resource name: "projects/{projectId}/databases/(default)/documents/{path}".</summary>
    public string Path => $"{Database.RootPath}/{RelativePath}";

    public CollectionReference Parent => new(Database, InMemoryStore.ParentOf(RelativePath)!);

    internal string RelativePath { get; }

    public CollectionReference Collection(string path) => new(Database, FirestoreDb.CheckPath($"{RelativePath}/{path}", even: false));

    public async Task<DocumentSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        await Database.AuthorizeAsync(cancellationToken).ConfigureAwait(false);
        return Snapshot();
    }

    /// <summary>Overwrites the document, or with <see cref="SetOptions.MergeAll"/> merges into it; creates it if missing.</summary>
    public Task<WriteResult> SetAsync(object documentData, SetOptions? options = null, CancellationToken cancellationToken = default)
    {
        var fields = ValueMapping.ToFields(documentData);
        return WriteAsync(stored => Apply(options?.Merge == true ? stored : null, fields), cancellationToken);
    }

    /// <summary>Fails with AlreadyExists when the document exists.</summary>
    public Task<WriteResult> CreateAsync(object documentData, CancellationToken cancellationToken = default)
    {
        var fields = ValueMapping.ToFields(documentData);
        return WriteAsync(stored => stored is null
            ? Apply(null, fields)
            : throw FirestoreDb.Failure(StatusCode.AlreadyExists, $"Document already exists: {Path}"), cancellationToken);
    }

    /// <summary>
    /// Keys are dot-separated field paths. Without a precondition the document must exist, else the update
    /// fails with NotFound.
    /// </summary>
#nullable disable annotations
    public Task<WriteResult> UpdateAsync(IDictionary<string, object> updates, Precondition precondition = null, CancellationToken cancellationToken = default)
#nullable restore annotations
    {
        ArgumentNullException.ThrowIfNull(updates);
        if (updates.Count == 0)
        {
            throw new ArgumentException("An update needs at least one field.", nameof(updates));
        }
        var values = updates.Select(u => (Path: u.Key.Split('.'), Value: ValueMapping.ToStored(u.Value))).ToList();
        return WriteAsync(stored =>
        {
            Check(stored, precondition ?? Precondition.MustExist);
            var fields = stored is null ? new Dictionary<string, object?>() : new Dictionary<string, object?>(stored.Fields);
            foreach (var (path, value) in values)
            {
                ValueMapping.WritePath(fields, path, value);
            }
            return fields;
        }, cancellationToken);
    }

    public Task<WriteResult> UpdateAsync(string field, object? value, Precondition? precondition = null, CancellationToken cancellationToken = default) =>
        UpdateAsync(new Dictionary<string, object?> { [field] = value }, precondition, cancellationToken);

    /// <summary>Deleting a missing document succeeds unless the precondition is MustExist.</summary>
    public Task<WriteResult> DeleteAsync(Precondition? precondition = null, CancellationToken cancellationToken = default) =>
        WriteAsync(stored =>
        {
            Check(stored, precondition ?? Precondition.None);
            return null;
        }, cancellationToken);

    /// <summary>Delivers the document at once and after each change; a missing document arrives with Exists false.</summary>
    public FirestoreChangeListener Listen(Action<DocumentSnapshot> callback, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(callback);
        return Database.Listen(RelativePath, () =>
        {
            var snapshot = Snapshot();
            return (snapshot.Signature, snapshot);
        }, callback, cancellationToken);
    }

    private DocumentSnapshot Snapshot() => new(this, Database.Store.Get(RelativePath));

    private async Task<WriteResult> WriteAsync(Func<StoredDocument?, Dictionary<string, object?>?> change, CancellationToken cancellationToken)
    {
        await Database.AuthorizeAsync(cancellationToken).ConfigureAwait(false);
        return new WriteResult(Database.Store.Write(RelativePath, change));
    }

    // Fields written over the stored document (merge) or over nothing (overwrite).
    private static Dictionary<string, object?> Apply(StoredDocument? stored, Dictionary<string, object?> fields)
    {
        var result = stored is null ? new Dictionary<string, object?>() : new Dictionary<string, object?>(stored.Fields);
        foreach (var (key, value) in fields)
        {
            ValueMapping.Write(result, key, value, merge: stored is not null);
        }
        return result;
    }

    private void Check(StoredDocument? stored, Precondition precondition)
    {
        if (precondition.Exists == true && stored is null)
        {
            throw FirestoreDb.Failure(StatusCode.NotFound, $"No document to update: {Path}");
        }
    }
}

/// <summary>A collection's location; as a query it yields all of the collection's documents.</summary>
public sealed class CollectionReference : Query
{
    internal CollectionReference(FirestoreDb database, string relativePath) : base(database, relativePath, [])
    {
    }

    public string Id => CollectionPath[(CollectionPath.LastIndexOf('/') + 1)..];

    /// <summary>The full resource name: "projects/{projectId}/databases/(default)/documents/{path}".</summary>
    public string Path => $"{Database.RootPath}/{CollectionPath}";

    /// <summary>The document holding this collection; null for a root collection.</summary>
    public DocumentReference? Parent => InMemoryStore.ParentOf(CollectionPath) is { } parent ? new DocumentReference(Database, parent) : null;

    /// <summary>A new document with a random 20-character id; nothing is written.</summary>
    public DocumentReference Document() => Document(FirestoreDb.NewId());

    public DocumentReference Document(string path) => new(Database, FirestoreDb.CheckPath($"{CollectionPath}/{path}", even: true));

    public async Task<DocumentReference> AddAsync(object documentData, CancellationToken cancellationToken = default)
    {
        var document = Document();
        await document.CreateAsync(documentData, cancellationToken).ConfigureAwait(false);
        return document;
    }
}

/// <summary>
/// Filters on a collection's direct children (or a collection group's). A document lacking the filtered field never
/// matches; results come in path order, which is document-id order within one collection.
/// </summary>
public class Query
{
    private readonly (string FieldPath, Func<object?, bool> Matches)[] _filters;

    internal Query(FirestoreDb database, string collectionPath, (string, Func<object?, bool>)[] filters)
    {
        Database = database;
        CollectionPath = collectionPath;
        _filters = filters;
    }

    public FirestoreDb Database { get; }

    internal string CollectionPath { get; }

    /// <summary>A null value matches a stored null.</summary>
    public Query WhereEqualTo(string fieldPath, object? value)
    {
        var expected = ValueMapping.ToStored(value);
        return Where(fieldPath, field => ValueMapping.ValueEquals(field, expected));
    }

    public Query WhereArrayContains(string fieldPath, object? value)
    {
        var expected = ValueMapping.ToStored(value);
        return Where(fieldPath, field => field is List<object?> list && list.Any(item => ValueMapping.ValueEquals(item, expected)));
    }

    public Query WhereIn(string fieldPath, IEnumerable values)
    {
        ArgumentNullException.ThrowIfNull(values);
        var candidates = values.Cast<object?>().Select(ValueMapping.ToStored).ToList();
        return Where(fieldPath, field => candidates.Any(candidate => ValueMapping.ValueEquals(field, candidate)));
    }

    public async Task<QuerySnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        await Database.AuthorizeAsync(cancellationToken).ConfigureAwait(false);
        return Snapshot();
    }

    /// <summary>Delivers the result at once (also when empty) and after each write that changes it.</summary>
    public FirestoreChangeListener Listen(Action<QuerySnapshot> callback, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(callback);
        return Database.Listen(CollectionPath, () =>
        {
            var snapshot = Snapshot();
            return (snapshot.Signature, snapshot);
        }, callback, cancellationToken);
    }

    private Query Where(string fieldPath, Func<object?, bool> matches) => new(Database, CollectionPath, [.. _filters, (fieldPath, matches)]);

    private QuerySnapshot Snapshot() => new(this, Database.Store.List(CollectionPath)
        .Where(d => _filters.All(f => ValueMapping.TryGetField(d.Document.Fields, f.FieldPath, out var field) && f.Matches(field)))
        .Select(d => new DocumentSnapshot(new DocumentReference(Database, d.Path), d.Document))
        .ToList());
}

/// <summary>How SetAsync treats the stored document.</summary>
public sealed class SetOptions
{
    private SetOptions(bool merge) => Merge = merge;

    public static SetOptions Overwrite { get; } = new(false);

    /// <summary>Keeps stored fields the data leaves out, maps included.</summary>
    public static SetOptions MergeAll { get; } = new(true);

    public bool Merge { get; }
}

/// <summary>A condition the stored document must meet for a write to apply.</summary>
public sealed class Precondition
{
    private Precondition(bool? exists) => Exists = exists;

    public static Precondition None { get; } = new((bool?)null);

    public static Precondition MustExist { get; } = new(true);

    internal bool? Exists { get; }
}

public sealed class WriteResult
{
    internal WriteResult(Timestamp updateTime) => UpdateTime = updateTime;

    public Timestamp UpdateTime { get; }
}
