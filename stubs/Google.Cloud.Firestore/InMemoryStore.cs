// Stand-in for the Firestore server: one in-memory document database per project id, shared by the whole process.
using System.Collections.Concurrent;

namespace Google.Cloud.Firestore;

/// <summary>A stored document; its fields are never changed in place, a write stores a new record.</summary>
internal sealed record StoredDocument(Dictionary<string, object?> Fields, Timestamp CreateTime, Timestamp UpdateTime, long Version);

internal sealed class InMemoryStore
{
    private static readonly ConcurrentDictionary<string, InMemoryStore> Projects = new();

    private readonly object _gate = new();
    // Keyed by the document path relative to the database root, e.g. "groups/g1/members/u1".
    private readonly Dictionary<string, StoredDocument> _documents = new(StringComparer.Ordinal);
    private readonly List<Watch> _watches = [];
    private long _version;

    public static InMemoryStore ForProject(string projectId) => Projects.GetOrAdd(projectId, _ => new InMemoryStore());

    public static string? ParentOf(string path) => path.LastIndexOf('/') is var slash and >= 0 ? path[..slash] : null;

    /// <summary>Whether the document sits directly in the collection; "**/{id}" is the group of every collection of that id.</summary>
    public static bool InCollection(string documentPath, string collectionPath) =>
        ParentOf(documentPath) is { } parent && (parent == collectionPath || collectionPath.StartsWith("**/", StringComparison.Ordinal)
            && (parent == collectionPath[3..] || parent.EndsWith(collectionPath[2..], StringComparison.Ordinal)));

    public StoredDocument? Get(string path)
    {
        lock (_gate)
        {
            return _documents.GetValueOrDefault(path);
        }
    }

    /// <summary>The direct children of the collection (or collection group), in path order.</summary>
    public List<(string Path, StoredDocument Document)> List(string collectionPath)
    {
        lock (_gate)
        {
            return _documents.Where(d => InCollection(d.Key, collectionPath))
                .OrderBy(d => d.Key, StringComparer.Ordinal)
                .Select(d => (d.Key, d.Value))
                .ToList();
        }
    }

    /// <summary>
    /// Applies one write atomically: <paramref name="change"/> gets the stored document (null when missing) and
    /// returns the new fields, or null to delete; it throws to refuse the write. Listeners whose result changed
    /// are handed their new snapshot in write order.
    /// </summary>
    public Timestamp Write(string path, Func<StoredDocument?, Dictionary<string, object?>?> change)
    {
        var now = Timestamp.GetCurrentTimestamp();
        lock (_gate)
        {
            var stored = _documents.GetValueOrDefault(path);
            var fields = change(stored);
            if (fields is null ? stored is null : stored is not null && ValueMapping.ValueEquals(stored.Fields, fields, strict: true))
            {
                return now;
            }
            if (fields is null)
            {
                _documents.Remove(path);
            }
            else
            {
                _documents[path] = new StoredDocument(fields, stored?.CreateTime ?? now, now, ++_version);
            }
            foreach (var watch in _watches.Where(w => w.Covers(path)))
            {
                watch.Refresh();
            }
        }
        return now;
    }

    /// <summary>Starts a watch; its first snapshot goes out at once.</summary>
    public void Add(Watch watch)
    {
        lock (_gate)
        {
            if (watch.Listener.Ended)
            {
                return;
            }
            _watches.Add(watch);
            watch.Refresh();
        }
    }

    public void Remove(Watch watch)
    {
        lock (_gate)
        {
            _watches.Remove(watch);
        }
    }
}

/// <summary>
/// One listener's view of the store, a document or a collection query (its scope). Refreshed under the store's
/// lock, it hands the listener a snapshot whenever the result's signature (ids and versions) changes.
/// </summary>
internal sealed class Watch(string scope, FirestoreChangeListener listener, Func<(string Signature, Action Deliver)> evaluate)
{
    private string? _signature;

    public FirestoreChangeListener Listener => listener;

    public bool Covers(string documentPath) => documentPath == scope || InMemoryStore.InCollection(documentPath, scope);

    public void Refresh()
    {
        var (signature, deliver) = evaluate();
        if (signature != _signature)
        {
            _signature = signature;
            listener.Post(deliver);
        }
    }
}
