// Stands in for FirebaseAuthentication.net's FirebaseAuthProvider, EmailProvider and GoogleProvider.
namespace Firebase.Auth.Providers;

public abstract class FirebaseAuthProvider
{
}

public class EmailProvider : FirebaseAuthProvider
{
}

public class GoogleProvider : FirebaseAuthProvider
{
    // Left without nullable annotations, as the real library is, so callers see the same warnings on every platform.
#nullable disable
    public static AuthCredential GetCredential(string token, OAuthCredentialTokenType tokenType) =>
        new GoogleCredential(token);
#nullable restore

    // Only Google ID tokens reach this stand-in, so the token type needs no keeping.
    internal sealed class GoogleCredential(string token) : AuthCredential
    {
        public string Token { get; } = token;
    }
}

public enum OAuthCredentialTokenType
{
    IdToken,
}
