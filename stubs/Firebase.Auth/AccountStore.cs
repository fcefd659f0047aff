// Stands in for the Firebase Auth server's account database: in memory, one per API key, shared by every client in the process.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Firebase.Auth;

internal sealed class AccountStore
{
    private const string UidAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// Accounts live only in process memory, in one store per API key, and are gone when the
    /// process ends, unlike the Firebase server, which keeps them.
    /// </summary>
    private static readonly ConcurrentDictionary<string, AccountStore> ByApiKey = new();

    private readonly Lock _lock = new();
    private readonly Dictionary<string, Account> _byEmail = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Account> _byGoogleSub = new(StringComparer.Ordinal);

    public static AccountStore For(string apiKey) => ByApiKey.GetOrAdd(apiKey, _ => new AccountStore());

    public User CreateWithPassword(string email, string password, string? displayName)
    {
        lock (_lock)
        {
            if (_byEmail.ContainsKey(email))
            {
                throw new FirebaseAuthException("EMAIL_EXISTS", AuthErrorReason.EmailExists);
            }

            var account = new Account(NewUid(), email.ToLowerInvariant())
            {
                DisplayName = displayName,
                Password = PasswordHash.Create(password),
            };
            _byEmail[email] = account;
            return account.ToUser();
        }
    }

    public User VerifyPassword(string email, string password)
    {
        lock (_lock)
        {
            // A Google-only account has no password, as in Firebase.
            if (!_byEmail.TryGetValue(email, out var account) || account.Password is null)
            {
                throw new FirebaseAuthException("EMAIL_NOT_FOUND", AuthErrorReason.UnknownEmailAddress);
            }

            if (!account.Password.Matches(password))
            {
                throw new FirebaseAuthException("INVALID_PASSWORD", AuthErrorReason.WrongPassword);
            }

            return account.ToUser();
        }
    }

    /// <summary>The account of a Google user: found by Google subject, else by e-mail, else created.</summary>
    public User FindOrCreateForGoogle(string sub, string? email, string? name, string? picture)
    {
        lock (_lock)
        {
            if (!_byGoogleSub.TryGetValue(sub, out var account)
                && (email is null || !_byEmail.TryGetValue(email, out account)))
            {
                account = new Account(NewUid(), email?.ToLowerInvariant());
                if (email is not null)
                {
                    _byEmail[email] = account;
                }
            }

            _byGoogleSub[sub] = account;
            account.DisplayName ??= name;
            account.PhotoUrl ??= picture;
            return account.ToUser();
        }
    }

    // Firebase uids are 28 random alphanumerics.
    private static string NewUid() => RandomNumberGenerator.GetString(UidAlphabet, 28);

    private sealed class Account(string uid, string? email)
    {
        public string Uid { get; } = uid;

        public string? Email { get; } = email;

        public string? DisplayName { get; set; }

        public string? PhotoUrl { get; set; }

        public PasswordHash? Password { get; init; }

        public User ToUser() => new(Uid, new UserInfo { Email = Email, DisplayName = DisplayName, PhotoUrl = PhotoUrl });
    }

    /// <summary>
    /// Hashes with PBKDF2-SHA256 and a 16-byte random salt, where Firebase's server uses its own
    /// scrypt variant; the salt and hash stay private, so only Matches reads them.
    /// </summary>
    private sealed class PasswordHash
    {
        private const int Iterations = 10_000;

        private readonly byte[] _salt;
        private readonly byte[] _hash;

        private PasswordHash(byte[] salt, byte[] hash)
        {
            _salt = salt;
            _hash = hash;
        }

        public static PasswordHash Create(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            return new PasswordHash(salt, Derive(password, salt));
        }

        public bool Matches(string password) => CryptographicOperations.FixedTimeEquals(_hash, Derive(password, _salt));

        private static byte[] Derive(string password, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
    }
}
