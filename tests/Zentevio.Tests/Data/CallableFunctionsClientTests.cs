/*
 * Drives CallableFunctionsClient against an in-process handler that records each request and gives
 * back a preset status and body. The tests pin how a call is built, with URL, bearer token and
 * data envelope, and how results and failures are read, failures surfacing as
 * FunctionsCallException.
 */
using System.Net;
using System.Text.Json;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Data.Firebase.Config;
using Zentevio.Data.Firebase.Functions;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Data;

/// <summary>The callable protocol's rules, against answers given here.</summary>
public class CallableFunctionsClientTests
{
    /// <summary>
    /// No request reaches a network. HttpClient hands each request to SendAsync, which keeps the
    /// last request with its body and answers with the preset status and body.
    /// </summary>
    private sealed class Answering(HttpStatusCode status, string body) : HttpMessageHandler
    {
        public HttpRequestMessage? Request { get; private set; }
        public string? RequestBody { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            (Request, RequestBody) = (request, await request.Content!.ReadAsStringAsync(ct));
            return new HttpResponseMessage(status) { Content = new StringContent(body) };
        }
    }

    /// <summary>The client as DI builds it, for a signed-in user, on a server that gives the answer set here.</summary>
    private static async Task<(IFunctionsService Client, Answering Server)> ClientAsync(TestApp app, HttpStatusCode status, string body)
    {
        // Signing up first gives app.Auth an ID token that the client sends.
        await app.SignUpAsync();
        var server = new Answering(status, body);
        // Port 0 is never dialled, since the handler answers every request.
        return (new CallableFunctionsClient(new HttpClient(server), app.Auth, new FirebaseOptions { FunctionsBaseUrl = "http://127.0.0.1:0/fn/" }), server);
    }

    /// <summary>
    /// A well-formed error body passes its status and message through, unless the message only
    /// repeats the status, as with INTERNAL. A body that is not JSON, or is empty, falls back to a
    /// status taken from the HTTP code with a fixed Danish text. A 200 answer without a result
    /// field counts as INTERNAL.
    /// </summary>
    [Theory]
    [InlineData(403, """{"error":{"status":"PERMISSION_DENIED","message":"Du har ikke rettighed til at godkende."}}""", "PERMISSION_DENIED", "Du har ikke rettighed til at godkende.")]
    [InlineData(500, """{"error":{"status":"INTERNAL","message":"INTERNAL"}}""", "INTERNAL", "Der opstod en fejl på serveren. Prøv igen.")]
    [InlineData(404, "<html>Not Found</html>", "NOT_FOUND", "Funktionen eller dataene blev ikke fundet.")]
    [InlineData(503, "", "UNAVAILABLE", "Tjenesten er ikke tilgængelig lige nu. Prøv igen senere.")]
    [InlineData(200, """{"data":1}""", "INTERNAL", "Der opstod en fejl på serveren. Prøv igen.")]
    public async Task Errors_carry_the_functions_status_and_message_or_a_readable_fallback(int http, string body, string status, string message)
    {
        using var app = new TestApp();
        var (client, _) = await ClientAsync(app, (HttpStatusCode)http, body);
        var error = await Assert.ThrowsAsync<FunctionsCallException>(() =>
            client.CallAsync<ApproveActivityRequest, ApproveActivityResponse>("approveActivity", new("g1", "a1")));
        Assert.Equal((status, message), (error.Status, error.Message));
    }

    /// <summary>
    /// The URL is the base plus the function name. The request goes out wrapped as data, with
    /// camelCase names and explicit nulls, and a null result comes back as null.
    /// </summary>
    [Fact]
    public async Task A_call_posts_the_request_as_data_with_nulls_and_the_id_token_and_a_null_result_is_default()
    {
        using var app = new TestApp();
        var (client, server) = await ClientAsync(app, HttpStatusCode.OK, """{"result":null}""");
        var response = await client.CallAsync<UpdateProfileRequest, UpdateProfileResponse>("updateProfile",
            new UpdateProfileRequest("Anna", null, null, null, null, true));

        Assert.Null(response);
        Assert.Equal("http://127.0.0.1:0/fn/updateProfile", server.Request!.RequestUri!.ToString());
        Assert.Equal(("Bearer", await app.Auth.GetIdTokenAsync()), (server.Request.Headers.Authorization!.Scheme, server.Request.Headers.Authorization.Parameter));
        Assert.Equal("""{"data":{"name":"Anna","nickname":null,"phoneNumber":null,"address":null,"contactEmail":null,"shareContactInfoWithMembers":true}}""", server.RequestBody);
    }

    [Fact]
    public async Task An_anonymous_request_goes_out_by_its_members_and_an_object_result_reads_as_a_dictionary()
    {
        using var app = new TestApp();
        var (client, server) = await ClientAsync(app, HttpStatusCode.OK, """{"result":{"fineId":"x1"}}""");
        // Typed as object, the request still serialises by its runtime members, and the long 2_500
        // goes out as the plain number 2500.
        object request = new { groupId = "g1", amountMinor = 2_500L };
        var result = await client.CallAsync<object, Dictionary<string, JsonElement>>("createTeamFine", request);

        Assert.Equal("x1", result["fineId"].GetString());
        Assert.Equal("""{"data":{"groupId":"g1","amountMinor":2500}}""", server.RequestBody);
    }
}
