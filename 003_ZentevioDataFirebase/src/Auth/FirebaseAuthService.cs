/*
 * Wraps Firebase authentication behind IAuthService, with email/password and Google sign-in both
 * going through one FirebaseAuthClient set up with email and Google providers. Each Firebase user
 * it returns is mapped to an AuthUser. FirebaseAuthException failures become AuthException
 * carrying a Danish message chosen by error reason. After sign-up, a verification email is
 * requested straight from the Identity Toolkit REST endpoint without being awaited. The client's
 * User property is the shared signed-in state that CurrentUser, IsSignedIn and GetIdTokenAsync
 * read and SignOutAsync clears.
 */
using Firebase.Auth;
using Firebase.Auth.Providers;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Data.Firebase.Config;
using System.Net.Http.Json;

namespace Zentevio.Data.Firebase.Auth;

/// <summary>
/// Firebase Auth client implementation built on FirebaseAuthClient.
/// </summary>
public sealed class FirebaseAuthService : IAuthService
{
    /// <summary>
    /// Holds the signed-in user, so every member that depends on the session reads its User
    /// property.
    /// </summary>
    private readonly FirebaseAuthClient _client;
    private readonly IGoogleAuthBroker _googleAuthBroker;
    private readonly HttpClient _http;
    /// <summary>
    /// Kept apart from the client because the verification request builds its own URL with the key
    /// as a query parameter.
    /// </summary>
    private readonly string _webApiKey;
    private readonly string _identityToolkitBaseUrl;

    public FirebaseAuthService(
        FirebaseOptions options,
        IGoogleAuthBroker googleAuthBroker,
        HttpClient http)
    {
        _googleAuthBroker = googleAuthBroker;
        _http = http;
        _webApiKey = options.WebApiKey;
        _identityToolkitBaseUrl = options.IdentityToolkitBaseUrl;

        _client = new FirebaseAuthClient(new FirebaseAuthConfig
        {
            ApiKey = options.WebApiKey,
            AuthDomain = options.AuthDomain,
            Providers = new FirebaseAuthProvider[]
            {
                new EmailProvider(),
                new GoogleProvider(),
            },
        });
    }

    /// <summary>
    /// Builds a fresh AuthUser snapshot on every read, or returns null when nobody is signed in.
    /// </summary>
    public AuthUser? CurrentUser =>
        _client.User is { } user ? ToAuthUser(user) : null;

    public bool IsSignedIn => _client.User is not null;

    public async Task<AuthUser> SignInWithEmailPasswordAsync(string email, string password)
    {
        try
        {
            var credential = await _client.SignInWithEmailAndPasswordAsync(email, password);
            return ToAuthUser(credential.User);
        }
        catch (FirebaseAuthException ex)
        {
            // The caller sees only the mapped message, and any reason not listed in
            // FriendlyMessage falls back to the generic text.
            throw new AuthException(FriendlyMessage(ex.Reason));
        }
    }

    public async Task<AuthUser> SignUpWithEmailPasswordAsync(string email, string password)
    {
        try
        {
            var credential = await _client.CreateUserWithEmailAndPasswordAsync(email, password);
            // The task is discarded, so sign-up returns without waiting for the email request.
            // SendEmailVerificationAsync catches everything, so its failures never reach this
            // method.
            _ = SendEmailVerificationAsync(credential.User);
            return ToAuthUser(credential.User);
        }
        catch (FirebaseAuthException ex)
        {
            throw new AuthException(FriendlyMessage(ex.Reason));
        }
    }

    public async Task<AuthUser> SignInWithGoogleAsync()
    {
        try
        {
            // Google sign-in goes via a Google OAuth browser flow (IGoogleAuthBroker) and then
            // exchanges the resulting Google ID token for a Firebase session.
            var googleIdToken = await _googleAuthBroker.GetGoogleIdTokenAsync();
            var credential = GoogleProvider.GetCredential(googleIdToken, OAuthCredentialTokenType.IdToken);
            var firebaseCredential = await _client.SignInWithCredentialAsync(credential);
            return ToAuthUser(firebaseCredential.User);
        }
        catch (FirebaseAuthException ex)
        {
            throw new AuthException(FriendlyMessage(ex.Reason));
        }
        catch (Exception ex) when (ex is not AuthException)
        {
            // Reached for failures that are not from Firebase, such as errors in the browser flow.
            // The filter lets an AuthException thrown by the broker propagate with its own
            // message.
            throw new AuthException("Google-login mislykkedes. Prøv igen.");
        }
    }

    public Task SignOutAsync()
    {
        // The client signs out synchronously, so a completed task is returned.
        _client.SignOut();
        return Task.CompletedTask;
    }

    public async Task<string?> GetIdTokenAsync(bool forceRefresh = false)
    {
        // Throws when nobody is signed in rather than returning null, so callers must check
        // IsSignedIn first.
        var user = _client.User ?? throw new InvalidOperationException("Not signed in.");
        return await user.GetIdTokenAsync(forceRefresh);
    }

    /// <summary>
    /// Posts the VERIFY_EMAIL oob code request to the Identity Toolkit endpoint directly,
    /// using the freshly created user's ID token. Failures are swallowed: being unverified
    /// doesn't block using the app.
    /// </summary>
    private async Task SendEmailVerificationAsync(User user)
    {
        try
        {
            // The new user's ID token tells the endpoint which account should get the verification
            // email.
            var idToken = await user.GetIdTokenAsync();
            using var response = await _http.PostAsJsonAsync(
                $"{_identityToolkitBaseUrl}/v1/accounts:sendOobCode?key={_webApiKey}",
                new { requestType = "VERIFY_EMAIL", idToken });
            // A non-success status becomes an exception that the empty catch below discards, so
            // the outcome is never reported.
            response.EnsureSuccessStatusCode();
        }
        catch
        {
            // Non-fatal: the app still works without verification.
        }
    }

    /// <summary>
    /// Friendly Danish messages per error category.
    /// </summary>
    private static string FriendlyMessage(AuthErrorReason reason) => reason switch
    {
        AuthErrorReason.EmailExists => "Der findes allerede en konto med denne email. Prøv at logge ind i stedet.",
        AuthErrorReason.WrongPassword => "Forkert adgangskode.",
        AuthErrorReason.UserNotFound or AuthErrorReason.UnknownEmailAddress => "Vi kan ikke finde en konto med denne email.",
        AuthErrorReason.WeakPassword => "Adgangskoden er for svag - brug mindst 6 tegn.",
        AuthErrorReason.InvalidEmailAddress => "Emailadressen er ikke gyldig.",
        AuthErrorReason.MissingEmail => "Indtast en emailadresse.",
        AuthErrorReason.MissingPassword => "Indtast en adgangskode.",
        AuthErrorReason.UserDisabled => "Denne konto er blevet deaktiveret.",
        AuthErrorReason.TooManyAttemptsTryLater => "For mange forsøg - prøv igen om lidt.",
        _ => "Der opstod en fejl. Prøv igen.",
    };

    /// <summary>
    /// Copies only the uid and the profile fields from user.Info, while tokens stay with the
    /// client.
    /// </summary>
    private static AuthUser ToAuthUser(User user) => new()
    {
        Uid = user.Uid,
        DisplayName = user.Info.DisplayName,
        Email = user.Info.Email,
        PhotoUrl = user.Info.PhotoUrl,
    };
}
