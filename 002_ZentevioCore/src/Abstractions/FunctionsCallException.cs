namespace Zentevio.Core.Abstractions;

using Google.Cloud.Firestore;

/// <summary>
/// Thrown by IFirestoreService.CallFunctionAsync when the backend returns an
/// HttpsError. The Message is the human-readable text the function set
/// (e.g. "This invite isn't valid."). Caller surfaces it directly in the UI.
/// </summary>
public sealed class FunctionsCallException : Exception
{
    /// <summary>
    /// Status keeps the backend error code, apart from the message text shown to the user.
    /// </summary>
    public FunctionsCallException(string status, string message) : base(message)
    {
        Status = status;
    }

    public string Status { get; }
}
