// Stands in for the Windows App SDK's PushNotificationManager: hands out a local channel that no push ever reaches.
using System.Collections.Concurrent;

namespace Microsoft.Windows.PushNotifications;

public sealed class PushNotificationManager
{
    private readonly ConcurrentDictionary<Guid, PushNotificationChannel> _channels = new();

    private PushNotificationManager()
    {
    }

    public static PushNotificationManager Default { get; } = new();

    /// <summary>
    /// The real call registers the process for push activation with Windows; here nothing delivers
    /// pushes, so there is nothing to register with.
    /// </summary>
    public void Register()
    {
    }

    /// <summary>
    /// One channel per remote id for the life of the process, as WNS hands back the same channel
    /// while it is valid; an empty remote id names no app registration, so WNS refuses it. The real
    /// method returns IAsyncOperationWithProgress&lt;PushNotificationCreateChannelResult, PushNotificationCreateChannelStatus&gt;;
    /// WinRT types can't be had off Windows, so this returns a Task, which callers await the same way.
    /// </summary>
    public Task<PushNotificationCreateChannelResult> CreateChannelAsync(Guid remoteId)
    {
        if (remoteId == Guid.Empty)
        {
            return Task.FromResult(new PushNotificationCreateChannelResult(PushNotificationChannelStatus.CompletedFailure, null!));
        }

        var channel = _channels.GetOrAdd(remoteId, _ => new PushNotificationChannel(
            new Uri($"https://localhost/wns/{Guid.NewGuid():N}")));
        return Task.FromResult(new PushNotificationCreateChannelResult(PushNotificationChannelStatus.CompletedSuccess, channel));
    }
}
