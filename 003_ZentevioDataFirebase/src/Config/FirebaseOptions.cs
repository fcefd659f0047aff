namespace Zentevio.Data.Firebase.Config;

/// <summary>
/// The Firebase project's settings. The base URLs default to Firebase's own hosts; tests point them
/// at stand-ins on this machine. Reading them does no I/O, so services can be built at start-up.
/// </summary>
public sealed class FirebaseOptions
{
    /// <summary>
    /// The settings the Windows app starts with. Placeholders: replace them with the values of your
    /// Firebase project (Project settings in the Firebase console) before running the app.
    /// </summary>
    public static FirebaseOptions Windows { get; } = new()
    {
        ProjectId = "your-project-id",
        WebApiKey = "your-web-api-key",
        AuthDomain = "your-project-id.firebaseapp.com",
        StorageBucket = "your-project-id.firebasestorage.app",
        GoogleOAuthClientId = "your-desktop-client-id.apps.googleusercontent.com",
        GoogleOAuthClientSecret = "your-desktop-client-secret",
        StripePublishableKey = "pk_test_your-publishable-key",
    };

    public string ProjectId { get; init; } = string.Empty;

    public string WebApiKey { get; init; } = string.Empty;

    public string AuthDomain { get; init; } = string.Empty;

    public string StorageBucket { get; init; } = string.Empty;

    /// <summary>The Google OAuth Desktop client used for the browser sign-in.</summary>
    public string GoogleOAuthClientId { get; init; } = string.Empty;

    public string GoogleOAuthClientSecret { get; init; } = string.Empty;

    public string StripePublishableKey { get; init; } = string.Empty;

    /// <summary>
    /// The Azure app registration's application id that Windows push channels are created for; WNS
    /// refuses a channel for an empty id.
    /// </summary>
    public Guid WnsRemoteId { get; init; }

    /// <summary>The region the callable functions are deployed to; Firebase's default.</summary>
    public string FunctionsRegion { get; init; } = "us-central1";

    /// <summary>Where callable functions live; unless set, Firebase's host for the region and project.</summary>
    public string FunctionsBaseUrl
    {
        get => field ?? $"https://{FunctionsRegion}-{ProjectId}.cloudfunctions.net";
        init;
    }

    public string StorageBaseUrl { get; init; } = "https://firebasestorage.googleapis.com";

    /// <summary>The Identity Toolkit REST host, used for the verification e-mail.</summary>
    public string IdentityToolkitBaseUrl { get; init; } = "https://identitytoolkit.googleapis.com";
}
