// Stands in for the Windows App SDK's PushNotificationChannel, PushNotificationCreateChannelResult and PushNotificationChannelStatus.
namespace Microsoft.Windows.PushNotifications;

public sealed class PushNotificationChannel
{
    internal PushNotificationChannel(Uri uri)
    {
        Uri = uri;
    }

    public Uri Uri { get; }
}

public sealed class PushNotificationCreateChannelResult
{
    internal PushNotificationCreateChannelResult(PushNotificationChannelStatus status, PushNotificationChannel channel)
    {
        Status = status;
        Channel = channel;
    }

    public PushNotificationChannel Channel { get; }

    public PushNotificationChannelStatus Status { get; }
}

public enum PushNotificationChannelStatus
{
    // The real values; the in-progress states never occur here.
    CompletedSuccess = 2,
    CompletedFailure = 3,
}
