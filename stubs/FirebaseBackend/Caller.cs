// Stands in for the ID-token check the project's Cloud Functions and Firebase Storage do on each request.
using System.Buffers.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace FirebaseBackend;

/// <summary>The signed-in user a request comes from, as its Firebase ID token names them.</summary>
public sealed record Caller(string Uid, string? Email, string? Name)
{
    /// <summary>
    /// The caller of an "Authorization: Bearer {ID token}" request, or null without a readable token. The
    /// sign-in stand-in issues unsigned tokens, so only the payload is read: user_id (else sub), email, name.
    /// </summary>
    public static Caller? FromBearer(HttpRequest request) =>
        request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ", StringComparison.Ordinal)
            ? FromIdToken(header["Bearer ".Length..].Trim())
            : null;

    public static Caller? FromIdToken(string? token)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 })
        {
            return null;
        }
        try
        {
            using var payload = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1]));
            var claims = payload.RootElement;
            var uid = Claim(claims, "user_id") ?? Claim(claims, "sub");
            return string.IsNullOrEmpty(uid) ? null : new Caller(uid, Claim(claims, "email"), Claim(claims, "name"));
        }
        catch (Exception error) when (error is FormatException or JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    private static string? Claim(JsonElement claims, string name) =>
        claims.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
