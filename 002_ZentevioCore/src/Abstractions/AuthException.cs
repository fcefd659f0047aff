namespace Zentevio.Core.Abstractions;

/// <summary>
/// Thrown by IAuthService methods when Firebase Auth fails. Caller catches and
/// shows the message in the UI.
/// </summary>
public sealed class AuthException : Exception
{
    /// <summary>
    /// The message is shown to the user as is, so it should be readable text.
    /// </summary>
    public AuthException(string message) : base(message) { }
}
