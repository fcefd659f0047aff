// Stand-in for the FirestoreDb and FirestoreDbBuilder classes of the Google.Cloud.Firestore package.
using Grpc.Core;

namespace Google.Cloud.Firestore;

/// <summary>A database of one project; every instance with the same project id in the process sees the same data.</summary>
public sealed class FirestoreDb
{
    private readonly Func<string, CancellationToken, Task<string>>? _tokenAccessMethod;

    internal FirestoreDb(string projectId, Func<string, CancellationToken, Task<string>>? tokenAccessMethod)
    {
        ProjectId = projectId;
        _tokenAccessMethod = tokenAccessMethod;
        Store = InMemoryStore.ForProject(projectId);
    }

    public string ProjectId { get; }

    internal InMemoryStore Store { get; }

    internal string RootPath => $"projects/{ProjectId}/databases/(default)/documents";

    /// <summary>The stand-in has no credentials to detect, so the project id must be given.</summary>
    public static FirestoreDb Create(string? projectId = null) => new FirestoreDbBuilder { ProjectId = projectId }.Build();

    /// <summary>A path with an even number of segments, e.g. "users/u1".</summary>
    public DocumentReference Document(string path) => new(this, CheckPath(path, even: true));

    /// <summary>A path with an odd number of segments, e.g. "groups/g1/members".</summary>
    public CollectionReference Collection(string path) => new(this, CheckPath(path, even: false));

    /// <summary>Every collection, at any depth, whose path ends in the id, e.g. "signups".</summary>
    public Query CollectionGroup(string collectionId) => new(this, $"**/{CheckPath(collectionId, even: false)}", []);

    internal static string CheckPath(string path, bool even)
    {
        ArgumentNullException.ThrowIfNull(path);
        var segments = path.Split('/');
        return segments.Any(string.IsNullOrEmpty) || (segments.Length % 2 == 0) != even
            ? throw new ArgumentException($"'{path}' is not a valid {(even ? "document" : "collection")} path.", nameof(path))
            : path;
    }

    /// <summary>
    /// Each call to the server asks the token access method for a bearer token, as the real client's call
    /// credentials do; a failure or an empty token ends the call as Unauthenticated.
    /// </summary>
    internal async Task AuthorizeAsync(CancellationToken cancellationToken)
    {
        if (_tokenAccessMethod is null)
        {
            return;
        }
        string token;
        try
        {
            token = await _tokenAccessMethod("https://firestore.googleapis.com/", cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            throw new RpcException(new Status(StatusCode.Unauthenticated, "Getting the access token failed.", exception));
        }
        if (string.IsNullOrEmpty(token))
        {
            throw new RpcException(new Status(StatusCode.Unauthenticated, "The request had no access token."));
        }
    }

    internal static string NewId() =>
        System.Security.Cryptography.RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 20);

    internal static RpcException Failure(StatusCode code, string message) => new(new Status(code, message));

    internal FirestoreChangeListener Listen<TSnapshot>(string scope, Func<(string Signature, TSnapshot Snapshot)> evaluate,
        Action<TSnapshot> callback, CancellationToken cancellationToken)
    {
        var listener = new FirestoreChangeListener();
        var watch = new Watch(scope, listener, () =>
        {
            var (signature, snapshot) = evaluate();
            return (signature, () => callback(snapshot));
        });
        listener.Unregister = () => Store.Remove(watch);
        cancellationToken.Register(() => listener.End(completion => completion.TrySetCanceled(cancellationToken)));
        _ = StartAsync();
        return listener;

        async Task StartAsync()
        {
            try
            {
                await AuthorizeAsync(cancellationToken).ConfigureAwait(false);
                Store.Add(watch);
            }
            catch (Exception exception)
            {
                listener.End(completion => completion.TrySetException(exception));
            }
        }
    }
}

/// <summary>Builds a <see cref="FirestoreDb"/>; Build does no I/O.</summary>
public sealed class FirestoreDbBuilder
{
    public string? ProjectId { get; set; }

    /// <summary>Called with the auth URI before each call to the server; returns the bearer token to send.</summary>
    public Func<string, CancellationToken, Task<string>>? TokenAccessMethod { get; set; }

    public FirestoreDb Build() =>
        new(ProjectId ?? throw new InvalidOperationException("The stand-in needs ProjectId set."), TokenAccessMethod);
}
