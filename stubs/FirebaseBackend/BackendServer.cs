// Stands in for the project's Cloud Functions and Firebase Storage: the in-process server a test starts on 127.0.0.1.
using System.Net;
using System.Text.Json;
using FirebaseBackend.Functions;
using Google.Cloud.Firestore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace FirebaseBackend;

/// <summary>
/// Callable functions under {BaseUrl}/functions/{name}, Storage under {BaseUrl}/v0/b/{bucket}/o and the
/// Identity Toolkit's sendOobCode under {BaseUrl}/v1. The functions act on the in-memory Firestore of the
/// given project id, the one every FirestoreDb of that id in the process sees; so does the trigger that counts
/// duty sign-ups, which runs while the server does.
/// </summary>
public sealed class BackendServer : IAsyncDisposable
{
    /// <summary>Each area registers its functions; one line per area.</summary>
    private static readonly Action<FunctionTable>[] Areas =
    [
        ProfileFunctions.Map,
        ActivityFunctions.Map,
        TeamFundFunctions.Map,
        PaymentFunctions.Map,
        OnboardingFunctions.Map,
        MemberFunctions.Map,
        ConversationFunctions.Map,
    ];

    private readonly WebApplication _app;
    private readonly FunctionTable _functions = new();
    private readonly FirestoreDb _db;
    private readonly FirestoreChangeListener _dutySignupCounter;
    // Functions read, compute and write back (totals, counters); one call at a time keeps that consistent.
    private readonly SemaphoreSlim _oneCallAtATime = new(1, 1);

    private BackendServer(WebApplication app, string projectId)
    {
        _app = app;
        _db = FirestoreDb.Create(projectId);
        _dutySignupCounter = ActivityFunctions.CountDutySignups(_db);
        foreach (var map in Areas)
        {
            map(_functions);
        }
    }

    /// <summary>e.g. http://127.0.0.1:41234</summary>
    public string BaseUrl { get; private set; } = string.Empty;

    /// <summary>The prefix a client appends "/{name}" to.</summary>
    public string FunctionsBaseUrl => $"{BaseUrl}/functions";

    public string StorageBaseUrl => BaseUrl;

    public string IdentityToolkitBaseUrl => BaseUrl;

    /// <param name="scanDelay">How long after an upload the scan marks it clean (default 200 ms).</param>
    public static async Task<BackendServer> StartAsync(string projectId, TimeSpan? scanDelay = null, CancellationToken ct = default)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = [] });
        builder.WebHost.UseKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var server = new BackendServer(app, projectId);
        app.MapPost("/functions/{name}", server.CallAsync);
        new ObjectStore(scanDelay ?? TimeSpan.FromMilliseconds(200)).Map(app);
        app.MapPost("/v1/accounts:sendOobCode", SendOobCodeAsync);

        await app.StartAsync(ct);
        server.BaseUrl = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await _dutySignupCounter.StopAsync();
        await _app.StopAsync();
        await _app.DisposeAsync();
        _oneCallAtATime.Dispose();
    }

    /// <summary>Firebase's callable protocol: {"data": …} in; {"result": …} or {"error": {status, message}} out.</summary>
    private async Task<IResult> CallAsync(string name, HttpRequest request)
    {
        try
        {
            var handler = _functions.Find(name) ?? throw CallableException.NotFound($"Funktionen '{name}' findes ikke.");
            var caller = Caller.FromBearer(request)
                ?? throw new CallableException("UNAUTHENTICATED", "Du skal være logget ind.");
            JsonElement data;
            try
            {
                using var body = await JsonDocument.ParseAsync(request.Body);
                data = body.RootElement.ValueKind == JsonValueKind.Object && body.RootElement.TryGetProperty("data", out var value)
                    ? value.Clone()
                    : throw CallableException.Invalid("Forespørgslen mangler \"data\".");
            }
            catch (JsonException)
            {
                throw CallableException.Invalid("Forespørgslen er ikke gyldig JSON.");
            }

            await _oneCallAtATime.WaitAsync();
            try
            {
                return Results.Json(new { result = await handler(new CallContext(caller, _db), data) });
            }
            finally
            {
                _oneCallAtATime.Release();
            }
        }
        catch (CallableException error)
        {
            return Results.Json(new { error = new { status = error.Status, message = error.Message } }, statusCode: error.HttpStatus);
        }
        catch (Exception error)
        {
            _app.Logger.LogError(error, "Function {Name} failed", name);
            return Results.Json(new { error = new { status = "INTERNAL", message = "Der opstod en fejl på serveren. Prøv igen." } }, statusCode: 500);
        }
    }

    /// <summary>Identity Toolkit's sendOobCode: no mail leaves this machine; answers with the address it would go to.</summary>
    private static async Task<IResult> SendOobCodeAsync(HttpRequest request)
    {
        using var body = await JsonDocument.ParseAsync(request.Body);
        var caller = Caller.FromIdToken(body.RootElement.Field("idToken")?.GetString());
        return caller?.Email is { } email
            ? Results.Json(new { kind = "identitytoolkit#GetOobConfirmationCodeResponse", email })
            : Results.Json(new { error = new { code = 400, message = "INVALID_ID_TOKEN" } }, statusCode: 400);
    }
}
