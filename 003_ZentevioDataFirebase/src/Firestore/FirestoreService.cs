using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;

namespace Zentevio.Data.Firebase.Firestore;

/// <summary>
/// IFirestoreService on the Firestore client. Paths are relative to the database root, for example
/// "groups/g1/members". Listener callbacks run on thread-pool threads, one at a time per listener.
/// </summary>
public sealed class FirestoreService : IFirestoreService
{
    private readonly FirestoreDb _db;

    public FirestoreService(FirestoreDb db)
    {
        _db = db;
    }

    public async Task<T?> GetDocumentAsync<T>(string path) where T : class =>
        ToValue<T>(await _db.Document(path).GetSnapshotAsync());

    /// <summary>Overwrites the whole document; the [FirestoreDocumentId] property is not written.</summary>
    public Task SetDocumentAsync<T>(string path, T value) where T : class =>
        _db.Document(path).SetAsync(value);

    public Task DeleteDocumentAsync(string path) =>
        _db.Document(path).DeleteAsync();

    /// <summary>
    /// Keys are dot-separated field paths, so "reactions.{uid}" sets one map entry. The document must
    /// exist: updating a missing one fails with NotFound, which callers rely on.
    /// </summary>
    public Task UpdateAsync(string path, IReadOnlyDictionary<string, object?> fields) =>
        _db.Document(path).UpdateAsync(fields.ToDictionary(f => f.Key, f => f.Value!));

    /// <summary>Returns the new document's path from the database root, "{collectionPath}/{id}".</summary>
    public async Task<string> AddDocumentAsync<T>(string collectionPath, T value) where T : class
    {
        var document = await _db.Collection(collectionPath).AddAsync(value);
        return $"{collectionPath}/{document.Id}";
    }

    public Task<IReadOnlyList<T>> GetCollectionAsync<T>(string collectionPath) where T : class =>
        GetAsync<T>(_db.Collection(collectionPath));

    public Task<IReadOnlyList<T>> GetCollectionWhereArrayContains<T>(string collectionPath, string fieldPath, string value) where T : class =>
        GetAsync<T>(_db.Collection(collectionPath).WhereArrayContains(fieldPath, value));

    /// <summary>A missing document arrives as null, the first snapshot included.</summary>
    public IDisposable ListenDocument<T>(string path, Action<T?> onChanged, Action<Exception>? onError = null) where T : class =>
        Listen<DocumentSnapshot, T?>((callback, token) => _db.Document(path).Listen(callback, token), ToValue<T>, onChanged, onError);

    public IDisposable ListenCollection<T>(string collectionPath, Action<IReadOnlyList<T>> onChanged, Action<Exception>? onError = null) where T : class =>
        ListenQuery(_db.Collection(collectionPath), onChanged, onError);

    public IDisposable ListenCollectionWhereArrayContains<T>(string collectionPath, string fieldPath, string value, Action<IReadOnlyList<T>> onChanged, Action<Exception>? onError = null) where T : class =>
        ListenQuery(_db.Collection(collectionPath).WhereArrayContains(fieldPath, value), onChanged, onError);

    public IDisposable ListenCollectionWhereEqualTo<T>(string collectionPath, string fieldPath, object value, Action<IReadOnlyList<T>> onChanged, Action<Exception>? onError = null) where T : class =>
        ListenQuery(_db.Collection(collectionPath).WhereEqualTo(fieldPath, value), onChanged, onError);

    /// <summary>Matches only documents that have the field; Firestore takes at most 30 values.</summary>
    public IDisposable ListenCollectionWhereIn<T>(string collectionPath, string fieldPath, IReadOnlyList<object> values, Action<IReadOnlyList<T>> onChanged, Action<Exception>? onError = null) where T : class =>
        ListenQuery(_db.Collection(collectionPath).WhereIn(fieldPath, values), onChanged, onError);

    private static T? ToValue<T>(DocumentSnapshot snapshot) where T : class =>
        snapshot.Exists ? snapshot.ConvertTo<T>() : null;

    private static IReadOnlyList<T> ToList<T>(QuerySnapshot snapshot) =>
        snapshot.Documents.Select(document => document.ConvertTo<T>()).ToList();

    private static async Task<IReadOnlyList<T>> GetAsync<T>(Query query) =>
        ToList<T>(await query.GetSnapshotAsync());

    private static IDisposable ListenQuery<T>(Query query, Action<IReadOnlyList<T>> onChanged, Action<Exception>? onError) =>
        Listen<QuerySnapshot, IReadOnlyList<T>>((callback, token) => query.Listen(callback, token), ToList<T>, onChanged, onError);

    /// <summary>
    /// A snapshot that fails to convert (say an unknown enum name) goes to onError and the feed stays
    /// open; left to throw, it would end the listener without a word. A listener that ends in error
    /// hands onError the exception itself (an RpcException for a refused read), not the
    /// AggregateException around it, since callers check for PermissionDenied.
    /// </summary>
    private static IDisposable Listen<TSnapshot, TValue>(
        Func<Action<TSnapshot>, CancellationToken, FirestoreChangeListener> listen,
        Func<TSnapshot, TValue> convert,
        Action<TValue> onChanged,
        Action<Exception>? onError)
    {
        var subscription = new Subscription();
        var listener = listen(snapshot =>
        {
            // A snapshot already on its way when the caller disposed is dropped.
            if (subscription.IsDisposed)
            {
                return;
            }

            TValue value;
            try
            {
                value = convert(snapshot);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
                return;
            }

            onChanged(value);
        }, subscription.Token);

        listener.ListenerTask.ContinueWith(
            task =>
            {
                if (!subscription.IsDisposed)
                {
                    onError?.Invoke(task.Exception!.GetBaseException());
                }
            },
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted,
            TaskScheduler.Default);
        return subscription;
    }

    /// <summary>
    /// Stops the listener by cancelling the token it was started with. Unlike StopAsync, which the
    /// client allows once per listener, cancelling again does nothing, so a second Dispose is harmless.
    /// </summary>
    private sealed class Subscription : IDisposable
    {
        private readonly CancellationTokenSource _cancellation = new();

        public CancellationToken Token => _cancellation.Token;

        public bool IsDisposed => _cancellation.IsCancellationRequested;

        public void Dispose() => _cancellation.Cancel();
    }
}
