/*
 * Registers the app for Windows push notifications and adds the resulting channel URI to the
 * signed-in user's Firestore document.
 */
using Zentevio.Core.Abstractions;
using Zentevio.Data.Firebase.Config;
using Google.Cloud.Firestore;
using Microsoft.Windows.PushNotifications;

namespace Zentevio.Data.Firebase.Push;

public sealed class WnsPushService : IPushService
{
    private readonly IFirestoreService _firestoreService;
    private readonly IAuthService _authService;
    private readonly FirebaseOptions _options;

    public WnsPushService(IFirestoreService firestoreService, IAuthService authService, FirebaseOptions options)
    {
        _firestoreService = firestoreService;
        _authService = authService;
        _options = options;
    }

    public event EventHandler<string?>? DeepLinkReceived;

    public async Task RegisterForPushAsync()
    {
        var manager = PushNotificationManager.Default;
        manager.Register();
        // A channel is requested for the configured remote id. Any status other than
        // CompletedSuccess ends the method without writing anything or throwing.
        var result = await manager.CreateChannelAsync(_options.WnsRemoteId);
        if (result.Status == PushNotificationChannelStatus.CompletedSuccess)
        {
            // The sign-in check runs only after a channel succeeds, so a signed-out user fails
            // here, after registration has already happened.
            var uid = _authService.CurrentUser?.Uid ?? throw new InvalidOperationException("Not signed in.");
            // ArrayUnion adds the URI to pushTokens only if it is not already there, so repeat
            // registrations do not create duplicates.
            await _firestoreService.UpdateAsync($"users/{uid}", new Dictionary<string, object?>
            {
                ["pushTokens"] = FieldValue.ArrayUnion(result.Channel.Uri.ToString()),
            });
        }
    }
}
