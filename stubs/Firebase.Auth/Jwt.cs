// Stands in for the token handling of the Firebase Auth server: unsigned JWTs in and out.
using System.Buffers.Text;
using System.Text;
using System.Text.Json;

namespace Firebase.Auth;

internal static class Jwt
{
    private const string UnsignedHeader = """{"alg":"none","typ":"JWT"}""";

    /// <summary>header.payload. with alg "none" and an empty signature; claims whose value is null are left out.</summary>
    public static string Unsigned(IReadOnlyDictionary<string, object?> claims)
    {
        var present = claims.Where(c => c.Value is not null).ToDictionary(c => c.Key, c => c.Value);
        return $"{Encode(Encoding.UTF8.GetBytes(UnsignedHeader))}.{Encode(JsonSerializer.SerializeToUtf8Bytes(present))}.";
    }

    /// <summary>
    /// Reads the payload of a JWT (header.payload.signature, signature may be empty). The signature
    /// is not checked: no Google keys can be had here.
    /// </summary>
    public static JsonElement ReadPayload(string token)
    {
        var parts = token.Split('.');
        if (parts.Length != 3)
        {
            throw new FormatException("A JWT has three dot-separated parts.");
        }

        using var header = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[0]));
        using var payload = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1]));
        if (header.RootElement.ValueKind != JsonValueKind.Object || payload.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new FormatException("A JWT's header and payload are JSON objects.");
        }

        return payload.RootElement.Clone();
    }

    private static string Encode(byte[] bytes) => Base64Url.EncodeToString(bytes);
}
