namespace Zentevio.Core.Abstractions;

/// <summary>
/// Runs the post-sign-in decision chain and navigates to the right first screen.
///
/// The chain (in order):
///   1) not signed in            -&gt; Login if invite code pending or welcome seen, else Welcome
///   2) signed in, no profile    -&gt; ProfileCompletion
///   3) signed in, profile done  -&gt; JoinGroup if invite code pending, else Shell for the
///                                  active group if it exists, else OnboardingChoice
/// </summary>
public interface IAppFlowCoordinator
{
    /// <summary>
    /// Reads Firestore and may throw; callers should expect no navigation on failure.
    /// </summary>
    Task ResolveAndNavigateAsync();
}
