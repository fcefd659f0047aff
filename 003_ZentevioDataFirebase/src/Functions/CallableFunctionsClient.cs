using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Zentevio.Core.Abstractions;
using Zentevio.Data.Firebase.Config;

namespace Zentevio.Data.Firebase.Functions;

/// <summary>
/// Calls the project's callable Cloud Functions by Firebase's callable protocol: POST {"data": request} with the
/// signed-in user's ID token to {FunctionsBaseUrl}/{name}; the answer is {"result": …} or {"error": {status, message}}.
/// </summary>
public sealed class CallableFunctionsClient(HttpClient http, IAuthService authService, FirebaseOptions options) : IFunctionsService
{
    public async Task<TResponse> CallAsync<TRequest, TResponse>(string name, TRequest request)
    {
        var idToken = await authService.GetIdTokenAsync();
        // Boxed as object, so the request goes out by its runtime type (TeamFund sends anonymous objects), nulls included.
        var body = JsonSerializer.Serialize(new Dictionary<string, object?> { ["data"] = request });
        using var message = new HttpRequestMessage(HttpMethod.Post, $"{options.FunctionsBaseUrl.TrimEnd('/')}/{name}")
        {
            Content = new StringContent(body, Encoding.UTF8, "application/json"),
        };
        // Without a signed-in user the call goes out without a token, and the function answers UNAUTHENTICATED.
        if (!string.IsNullOrEmpty(idToken))
        {
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
        }

        using var response = await http.SendAsync(message);
        var root = Parse(await response.Content.ReadAsStringAsync());
        if (response.IsSuccessStatusCode && root?.TryGetProperty("result", out var result) == true)
        {
            // A function that returns nothing answers {"result": null}; the empty response records take that as default.
            return result.ValueKind == JsonValueKind.Null ? default! : result.Deserialize<TResponse>()!;
        }

        // The function's own error when the body has one; otherwise what the HTTP status says.
        var error = root?.TryGetProperty("error", out var e) == true && e.ValueKind == JsonValueKind.Object ? e : (JsonElement?)null;
        var status = Text(error, "status") ?? StatusOf((int)response.StatusCode);
        var text = Text(error, "message");
        throw new FunctionsCallException(status, string.IsNullOrWhiteSpace(text) || text == status ? Fallback(status) : text);
    }

    private static JsonElement? Parse(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            return document.RootElement.ValueKind == JsonValueKind.Object ? document.RootElement.Clone() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string? Text(JsonElement? element, string name) =>
        element?.TryGetProperty(name, out var value) == true && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>The canonical code Firebase's clients read from an HTTP status; a 200 without a result is INTERNAL.</summary>
    private static string StatusOf(int httpStatus) => httpStatus switch
    {
        200 => "INTERNAL",
        400 => "INVALID_ARGUMENT",
        401 => "UNAUTHENTICATED",
        403 => "PERMISSION_DENIED",
        404 => "NOT_FOUND",
        409 => "ABORTED",
        429 => "RESOURCE_EXHAUSTED",
        499 => "CANCELLED",
        500 => "INTERNAL",
        501 => "UNIMPLEMENTED",
        503 => "UNAVAILABLE",
        504 => "DEADLINE_EXCEEDED",
        _ => "UNKNOWN",
    };

    /// <summary>Shown when the server gives no readable message of its own.</summary>
    private static string Fallback(string status) => status switch
    {
        "INVALID_ARGUMENT" or "FAILED_PRECONDITION" or "OUT_OF_RANGE" => "Serveren afviste forespørgslen.",
        "UNAUTHENTICATED" => "Du skal logge ind igen.",
        "PERMISSION_DENIED" => "Du har ikke rettighed til at gøre dette.",
        "NOT_FOUND" => "Funktionen eller dataene blev ikke fundet.",
        "ALREADY_EXISTS" => "Det findes allerede.",
        "ABORTED" => "Handlingen blev afbrudt. Prøv igen.",
        "RESOURCE_EXHAUSTED" => "For mange forsøg - prøv igen om lidt.",
        "CANCELLED" => "Handlingen blev annulleret.",
        "UNIMPLEMENTED" or "UNAVAILABLE" => "Tjenesten er ikke tilgængelig lige nu. Prøv igen senere.",
        "DEADLINE_EXCEEDED" => "Serveren svarede ikke i tide. Prøv igen.",
        _ => "Der opstod en fejl på serveren. Prøv igen.",
    };
}
