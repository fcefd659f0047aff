// Stands in for FirebaseAuthentication.net's FirebaseAuthException and AuthErrorReason.
namespace Firebase.Auth;

public class FirebaseAuthException : Exception
{
    public FirebaseAuthException(string message, AuthErrorReason reason)
        : base(message)
    {
        Reason = reason;
    }

    public AuthErrorReason Reason { get; }
}

// Only the reasons the callers name, plus InvalidIDToken for a Google token that can't be read.
public enum AuthErrorReason
{
    UserDisabled,
    UserNotFound,
    InvalidEmailAddress,
    MissingPassword,
    WeakPassword,
    EmailExists,
    MissingEmail,
    UnknownEmailAddress,
    WrongPassword,
    TooManyAttemptsTryLater,
    InvalidIDToken,
}
