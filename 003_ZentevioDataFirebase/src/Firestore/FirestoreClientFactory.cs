using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Data.Firebase.Config;

namespace Zentevio.Data.Firebase.Firestore;

public static class FirestoreClientFactory
{
    /// <summary>
    /// Build does no I/O; the token is fetched per call, so the client can be built before anyone
    /// signs in. Firestore then checks its security rules against the signed-in user.
    /// </summary>
    public static FirestoreDb Create(FirebaseOptions options, IAuthService authService) =>
        new FirestoreDbBuilder
        {
            // Set explicitly, so the client never probes the environment for a project.
            ProjectId = options.ProjectId,
            TokenAccessMethod = async (_, _) =>
                await authService.GetIdTokenAsync() ?? throw new InvalidOperationException("Not signed in."),
        }.Build();
}
