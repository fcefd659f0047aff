// Stands in for FirebaseAuthentication.net's FirebaseAuthClient, answering from the in-memory AccountStore instead of Identity Toolkit.
using System.Text.Json;
using System.Text.RegularExpressions;
using Firebase.Auth.Providers;

namespace Firebase.Auth;

public class FirebaseAuthClient
{
    private static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    private readonly FirebaseAuthConfig _config;
    private readonly AccountStore _accounts;

    public FirebaseAuthClient(FirebaseAuthConfig config)
    {
        // The real client refuses a config without these, before any request is made.
        if (string.IsNullOrWhiteSpace(config.ApiKey))
        {
            throw new ArgumentException("API Key must be set.");
        }

        if (string.IsNullOrWhiteSpace(config.AuthDomain))
        {
            throw new ArgumentException("Auth domain must be set.");
        }

        _config = config;
        _accounts = AccountStore.For(config.ApiKey);
    }

    /// <summary>The signed-in user, or null when signed out.</summary>
    public User? User { get; private set; }

    public Task<UserCredential> SignInWithEmailAndPasswordAsync(string email, string password)
    {
        RequireProvider<EmailProvider>();
        CheckEmailAndPassword(email, password);
        // The task is already complete when it is returned, because nothing here is awaited.
        return Task.FromResult(SignIn(_accounts.VerifyPassword(email, password)));
    }

    public Task<UserCredential> CreateUserWithEmailAndPasswordAsync(string email, string password, string? displayName = null)
    {
        RequireProvider<EmailProvider>();
        CheckEmailAndPassword(email, password);
        if (password.Length < 6)
        {
            throw new FirebaseAuthException("WEAK_PASSWORD : Password should be at least 6 characters", AuthErrorReason.WeakPassword);
        }

        return Task.FromResult(SignIn(_accounts.CreateWithPassword(email, password, displayName)));
    }

    /// <summary>
    /// Reads the Google token's claims without checking their signature, audience or expiry, all of
    /// which the Identity Toolkit server verifies; a credential that is not a GoogleCredential
    /// fails the cast with InvalidCastException.
    /// </summary>
    public Task<UserCredential> SignInWithCredentialAsync(AuthCredential credential)
    {
        RequireProvider<GoogleProvider>();
        var google = (GoogleProvider.GoogleCredential)credential;

        string sub;
        string? email, name, picture;
        try
        {
            var claims = Jwt.ReadPayload(google.Token);
            sub = Claim(claims, "sub") ?? throw new FormatException("The token has no sub claim.");
            email = Claim(claims, "email");
            name = Claim(claims, "name");
            picture = Claim(claims, "picture");
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            throw new FirebaseAuthException($"INVALID_IDP_RESPONSE : {ex.Message}", AuthErrorReason.InvalidIDToken);
        }

        return Task.FromResult(SignIn(_accounts.FindOrCreateForGoogle(sub, email, name, picture)));
    }

    public void SignOut()
    {
        User = null;
    }

    private UserCredential SignIn(User user)
    {
        User = user;
        return new UserCredential(user);
    }

    private void RequireProvider<T>() where T : FirebaseAuthProvider
    {
        if (!_config.Providers.OfType<T>().Any())
        {
            throw new InvalidOperationException($"{typeof(T).Name} is not among the configured providers.");
        }
    }

    private static void CheckEmailAndPassword(string email, string password)
    {
        if (string.IsNullOrEmpty(email))
        {
            throw new FirebaseAuthException("MISSING_EMAIL", AuthErrorReason.MissingEmail);
        }

        if (!EmailPattern.IsMatch(email))
        {
            throw new FirebaseAuthException("INVALID_EMAIL", AuthErrorReason.InvalidEmailAddress);
        }

        if (string.IsNullOrEmpty(password))
        {
            throw new FirebaseAuthException("MISSING_PASSWORD", AuthErrorReason.MissingPassword);
        }
    }

    private static string? Claim(JsonElement claims, string name) =>
        claims.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String && value.GetString() is { Length: > 0 } s
            ? s
            : null;
}
