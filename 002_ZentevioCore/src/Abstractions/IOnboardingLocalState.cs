namespace Zentevio.Core.Abstractions;

/// <summary>
/// Flags that drive the post-login welcome and onboarding flow.
/// </summary>
public interface IOnboardingLocalState
{
    /// <summary>Whether the welcome screen has been shown and dismissed.</summary>
    bool HasSeenWelcome { get; }

    /// <summary>An invite code captured before sign-in.</summary>
    string? PendingInviteCode { get; }

    void MarkWelcomeSeen();
    /// <summary>
    /// The code stays in PendingInviteCode until ClearPendingInvite is called.
    /// </summary>
    void CapturePendingInvite(string code);
    void ClearPendingInvite();
}
