namespace Zentevio.Tests.Support;

/// <summary>
/// Runs a test's body as the app's UI thread runs a page: the body and all work posted to this context (a
/// view model's listener updates) one at a time, in the order posted.
/// </summary>
public sealed class UiThread : SynchronizationContext
{
    private readonly object _gate = new();
    private Task _queue = Task.CompletedTask;

    public static Task RunAsync(Func<Task> body)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        new UiThread().Post(async _ =>
        {
            try
            {
                await body();
                done.SetResult();
            }
            catch (Exception error)
            {
                done.SetException(error);
            }
        }, null);
        return done.Task;
    }

    public override void Post(SendOrPostCallback callback, object? state)
    {
        lock (_gate)
        {
            _queue = _queue.ContinueWith(_ =>
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    callback(state);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }, TaskScheduler.Default);
        }
    }
}
