// Stands in for FirebaseAuthentication.net's FirebaseAuthConfig.
using Firebase.Auth.Providers;

namespace Firebase.Auth;

/// <summary>
/// Only these settings; the real config has more.
/// </summary>
public class FirebaseAuthConfig
{
    public string ApiKey { get; set; } = string.Empty;

    public string AuthDomain { get; set; } = string.Empty;

    public FirebaseAuthProvider[] Providers { get; set; } = [];
}
