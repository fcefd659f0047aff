// Stand-in for the FirestoreChangeListener class of the Google.Cloud.Firestore package.
namespace Google.Cloud.Firestore;

/// <summary>
/// An ongoing listen. Snapshots reach the callback on thread-pool threads, one at a time and in write order.
/// </summary>
public sealed class FirestoreChangeListener
{
    private readonly TaskCompletionSource _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly object _gate = new();
    private Task _deliveries = Task.CompletedTask;
    private bool _ended;
    private int _stopCalls;

    internal FirestoreChangeListener()
    {
    }

    /// <summary>Runs to completion after StopAsync, is canceled by the Listen token, faults when the callback throws.</summary>
    public Task ListenerTask => _completion.Task;

    /// <summary>Set by the store's watch so that ending the listener also ends the watch.</summary>
    internal Action Unregister { get; set; } = () => { };

    internal bool Ended
    {
        get
        {
            lock (_gate)
            {
                return _ended;
            }
        }
    }

    /// <summary>Stops listening; a callback in progress may finish. Like the real client, a second call throws.</summary>
    public Task StopAsync(CancellationToken cancellationToken = default)
    {
        if (Interlocked.Increment(ref _stopCalls) > 1)
        {
            throw new InvalidOperationException("StopAsync may only be called once per listener.");
        }
        End(completion => completion.TrySetResult());
        return ListenerTask;
    }

    internal void Post(Action deliver)
    {
        lock (_gate)
        {
            _deliveries = _deliveries.ContinueWith(_ => Deliver(deliver), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }
    }

    /// <summary>Ends the listener once; the task completes after the delivery in progress.</summary>
    internal void End(Action<TaskCompletionSource> complete)
    {
        Task pending;
        lock (_gate)
        {
            if (_ended)
            {
                return;
            }
            _ended = true;
            pending = _deliveries;
        }
        Unregister();
        pending.ContinueWith(_ => complete(_completion), TaskScheduler.Default);
    }

    private void Deliver(Action deliver)
    {
        if (Ended)
        {
            return;
        }
        try
        {
            deliver();
        }
        catch (Exception exception)
        {
            End(completion => completion.TrySetException(exception));
        }
    }
}
