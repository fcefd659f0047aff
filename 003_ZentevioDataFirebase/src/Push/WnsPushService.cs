using Zentevio.Core.Abstractions;
using Google.Cloud.Firestore;
using Microsoft.Windows.PushNotifications;

namespace Zentevio.Data.Firebase.Push;

public sealed class WnsPushService : IPushService
{
    private readonly IFirestoreService _firestoreService;
    private readonly IAuthService _authService;

    public WnsPushService(IFirestoreService firestoreService, IAuthService authService)
    {
        _firestoreService = firestoreService;
        _authService = authService;
    }

    public event EventHandler<string?>? DeepLinkReceived;

    public async Task RegisterForPushAsync()
    {
        var manager = PushNotificationManager.Default;
        manager.Register();
        // If channel creation fails, the method returns without error and nothing is stored.
        var result = await manager.CreateChannelAsync(Guid.Empty);
        if (result.Status == PushNotificationChannelStatus.CompletedSuccess)
        {
            // Sign-in is checked only after a channel exists, so the platform registration happens
            // even when no user is signed in.
            var uid = _authService.CurrentUser?.Uid ?? throw new InvalidOperationException("Not signed in.");
            // ArrayUnion adds the channel URI only if it is absent, so re-registering doesn't
            // duplicate it. Older URIs are never removed here.
            await _firestoreService.UpdateAsync($"users/{uid}", new Dictionary<string, object?>
            {
                ["pushTokens"] = FieldValue.ArrayUnion(result.Channel.Uri.ToString()),
            });
        }
    }
}
