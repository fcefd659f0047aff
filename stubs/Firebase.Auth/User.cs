// Stands in for FirebaseAuthentication.net's User, UserInfo and UserCredential.
namespace Firebase.Auth;

public class User
{
    private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

    private readonly Lock _tokenLock = new();
    private string _idToken;
    private DateTimeOffset _expiresAt;

    internal User(string uid, UserInfo info)
    {
        Uid = uid;
        Info = info;
        (_idToken, _expiresAt) = MintToken();
    }

    public string Uid { get; }

    public UserInfo Info { get; }

    /// <summary>
    /// Hands back the session's ID token, minting a new one when asked to or when the old one is
    /// about to expire (the real library refreshes 10 s before expiry).
    /// </summary>
    public Task<string> GetIdTokenAsync(bool forceRefresh = false)
    {
        lock (_tokenLock)
        {
            if (forceRefresh || DateTimeOffset.UtcNow >= _expiresAt - TimeSpan.FromSeconds(10))
            {
                (_idToken, _expiresAt) = MintToken();
            }

            return Task.FromResult(_idToken);
        }
    }

    private (string Token, DateTimeOffset ExpiresAt) MintToken()
    {
        var now = DateTimeOffset.UtcNow;
        var expiresAt = now + TokenLifetime;
        var claims = new Dictionary<string, object?>
        {
            ["user_id"] = Uid,
            ["sub"] = Uid,
            ["email"] = Info.Email,
            ["name"] = Info.DisplayName,
            ["iat"] = now.ToUnixTimeSeconds(),
            ["exp"] = expiresAt.ToUnixTimeSeconds(),
        };
        return (Jwt.Unsigned(claims), expiresAt);
    }
}

public class UserInfo
{
    public string? DisplayName { get; set; }

    public string? Email { get; set; }

    public string? PhotoUrl { get; set; }
}

public class UserCredential
{
    internal UserCredential(User user)
    {
        User = user;
    }

    public User User { get; }
}
