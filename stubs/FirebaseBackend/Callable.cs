// Stands in for the project's Cloud Functions: the callable protocol, the function table and the caller's context.
using System.Text.Json;
using Google.Cloud.Firestore;
using Zentevio.Core.Models;

namespace FirebaseBackend;

/// <summary>A callable function: gets the caller and the request's "data", returns what goes out as "result".</summary>
public delegate Task<object?> CallableHandler(CallContext context, JsonElement data);

/// <summary>The functions of one server, by name; each area file registers its own in its Map.</summary>
public sealed class FunctionTable
{
    private readonly Dictionary<string, CallableHandler> _handlers = new(StringComparer.Ordinal);

    public void Add(string name, CallableHandler handler)
    {
        if (!_handlers.TryAdd(name, handler))
        {
            throw new InvalidOperationException($"Function '{name}' is registered twice.");
        }
    }

    internal CallableHandler? Find(string name) => _handlers.GetValueOrDefault(name);
}

/// <summary>An HttpsError: its status goes out as the canonical code, its message is shown to the user as it is.</summary>
public sealed class CallableException(string status, string message) : Exception(message)
{
    public string Status { get; } = status;

    public static CallableException Invalid(string message) => new("INVALID_ARGUMENT", message);

    public static CallableException NotFound(string message) => new("NOT_FOUND", message);

    public static CallableException Precondition(string message) => new("FAILED_PRECONDITION", message);

    /// <summary>"Du har ikke rettighed til at {action}."</summary>
    public static CallableException Denied(string action) => new("PERMISSION_DENIED", $"Du har ikke rettighed til at {action}.");

    /// <summary>The HTTP status Firebase sends with each canonical code.</summary>
    internal int HttpStatus => Status switch
    {
        "INVALID_ARGUMENT" or "FAILED_PRECONDITION" or "OUT_OF_RANGE" => 400,
        "UNAUTHENTICATED" => 401,
        "PERMISSION_DENIED" => 403,
        "NOT_FOUND" => 404,
        "ALREADY_EXISTS" or "ABORTED" => 409,
        "RESOURCE_EXHAUSTED" => 429,
        "CANCELLED" => 499,
        "UNIMPLEMENTED" => 501,
        "UNAVAILABLE" => 503,
        "DEADLINE_EXCEEDED" => 504,
        _ => 500,
    };
}

/// <summary>Who calls, and the project's database the functions act on.</summary>
public sealed class CallContext(Caller caller, FirestoreDb db)
{
    public string Uid => caller.Uid;

    public string? Email => caller.Email;

    public string? Name => caller.Name;

    public FirestoreDb Db { get; } = db;

    public static Timestamp Now => Timestamp.GetCurrentTimestamp();

    /// <summary>The document mapped to T, or null when it does not exist.</summary>
    public async Task<T?> GetAsync<T>(string path) where T : class
    {
        var snapshot = await Db.Document(path).GetSnapshotAsync();
        return snapshot.Exists ? snapshot.ConvertTo<T>() : null;
    }

    /// <summary>The document mapped to T; NOT_FOUND with the given message when it does not exist.</summary>
    public async Task<T> RequireAsync<T>(string path, string notFoundMessage) where T : class =>
        await GetAsync<T>(path) ?? throw CallableException.NotFound(notFoundMessage);

    /// <summary>The caller's own member document in the group (its id is the caller's uid).</summary>
    public async Task<Member> RequireMemberAsync(string groupId) =>
        await GetAsync<Member>($"groups/{groupId}/members/{Uid}")
        ?? throw new CallableException("PERMISSION_DENIED", "Du er ikke medlem af denne gruppe.");
}

/// <summary>Reads the request's fields; a missing or mistyped required field is INVALID_ARGUMENT.</summary>
public static class CallableData
{
    public static string String(this JsonElement data, string name) =>
        data.OptionalString(name) is { Length: > 0 } value ? value : throw CallableException.Invalid($"Feltet '{name}' mangler.");

    /// <summary>Null when the field is missing, null or blank; otherwise trimmed.</summary>
    public static string? OptionalString(this JsonElement data, string name) =>
        data.Field(name) is { ValueKind: JsonValueKind.String } value && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()!.Trim()
            : data.Field(name) is null or { ValueKind: JsonValueKind.Null or JsonValueKind.String }
                ? null
                : throw CallableException.Invalid($"Feltet '{name}' skal være tekst.");

    public static long Long(this JsonElement data, string name) =>
        data.Field(name) is { ValueKind: JsonValueKind.Number } value && value.TryGetInt64(out var number)
            ? number
            : throw CallableException.Invalid($"Feltet '{name}' skal være et helt tal.");

    public static bool Bool(this JsonElement data, string name) =>
        data.Field(name) is { ValueKind: JsonValueKind.True or JsonValueKind.False } value
            ? value.GetBoolean()
            : throw CallableException.Invalid($"Feltet '{name}' skal være sand eller falsk.");

    public static JsonElement? Field(this JsonElement data, string name) =>
        data.ValueKind == JsonValueKind.Object && data.TryGetProperty(name, out var value) ? value : null;
}
