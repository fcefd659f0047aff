using CommunityToolkit.Mvvm.ComponentModel;
using Grpc.Core;

namespace Zentevio.Core.Stores;

/// <summary>
/// Owns the lifecycle of a set of Firestore listeners.
/// Each store both starts and detaches its listeners itself, through the
/// protected register/stop helpers, exposed as <see cref="IDisposable"/> for DI.
///
/// <para>
/// Readiness is tracked per named key (<typeparamref name="TKey"/>, registered
/// via <see cref="ResetInitialLoadState"/>), so it can be expressed as
/// "which pieces are still awaited" instead of a hand-counted integer that has
/// to be kept in sync with the listener list. Only a subset of the keys is
/// treated as critical (<see cref="CriticalInitialLoadKeys"/>): those gate
/// <see cref="IsInitialLoadComplete"/>. Optional/secondary feeds still report
/// back through <see cref="MarkInitialLoadCompleted"/> but never block it.
/// </para>
/// </summary>
public abstract partial class ListenerLifecycleStoreBase<TKey> : ObservableObject, IDisposable
    where TKey : struct, Enum
{
    private readonly List<IDisposable> _listeners;
    private HashSet<TKey> _pendingInitialLoadKeys;

    /// <summary>
    /// Subset of the registered keys whose completion makes
    /// <see cref="IsInitialLoadComplete"/> true.
    /// </summary>
    protected abstract IReadOnlySet<TKey> CriticalInitialLoadKeys { get; }

    /// <summary>
    /// True once every critical listener of this store has reported at least once
    /// (success or error). Used to gate the shell's "connecting" indicator.
    /// </summary>
    [ObservableProperty]
    private bool _isInitialLoadComplete;

    /// <summary>
    /// Last error message reported by any of this store's listeners;
    /// permission-denied errors are ignored.
    /// </summary>
    [ObservableProperty]
    private string? _listenerErrorMessage;

    protected ListenerLifecycleStoreBase()
    {
        _listeners = [];
        // Every key starts out pending, so readiness stays false until Start enrolls the keys
        // again and the critical ones report.
        _pendingInitialLoadKeys = [.. Enum.GetValues<TKey>()];
    }

    /// <summary>
    /// Retains a listener whose registration was started elsewhere (for example a
    /// helper method that re-points an existing listener) so the store still detaches it.
    /// </summary>
    protected void RegisterListener(IDisposable listener)
    {
        // A listener callback may register one while Start registers the rest on another thread.
        lock (_listeners)
        {
            _listeners.Add(listener);
        }
    }

    /// <summary>
    /// Registers the full set of keys this store expects, and flags the load as
    /// incomplete. The caller is responsible for registering every listener whose
    /// key it just enrolled; <see cref="MarkInitialLoadCompleted"/> relies on this
    /// being a superset of the keys it is then asked to mark.
    /// </summary>
    protected void ResetInitialLoadState()
    {
        // The pending set is rebuilt from the enum, so a new key value is awaited without any
        // change here.
        HashSet<TKey> allKeys = [];
        foreach (var key in Enum.GetValues<TKey>())
        {
            allKeys.Add(key);
        }

        _pendingInitialLoadKeys = allKeys;
        // Cleared on each restart, so a previous group's readiness does not carry over.
        IsInitialLoadComplete = false;
    }

    /// <summary>
    /// Call once per listener when its first snapshot (or terminal error) arrives.
    /// Marks <paramref name="key"/>'s slice of the load as resolved; readiness only
    /// becomes good once every key in <see cref="CriticalInitialLoadKeys"/> has been
    /// marked. Non-critical keys mark the same way but never flip the gate.
    /// </summary>
    protected void MarkInitialLoadCompleted(TKey key)
    {
        // Removing a key twice, or a key that is not pending, does nothing, so later snapshots can
        // call this freely.
        _pendingInitialLoadKeys.Remove(key);
        // Once true, the flag stays true until the next reset; later snapshots never lower it.
        if (!IsInitialLoadComplete &&
            !_pendingInitialLoadKeys.Overlaps(CriticalInitialLoadKeys))
        {
            IsInitialLoadComplete = true;
        }
    }

    /// <summary>
    /// Records an error reported by a listener registered through
    /// <see cref="RegisterListener"/>. Pass it as the `onError` callback of those
    /// listeners so the shell can surface the failure to the user.
    /// </summary>
    protected void ReportListenerError(Exception exception)
    {
        // A permission-denied error returns without touching ListenerErrorMessage, so any earlier
        // message is left as it was.
        if (exception is RpcException rpc && rpc.StatusCode == StatusCode.PermissionDenied)
        {
            return;
        }

        // Only the latest message is kept; a successful snapshot does not clear it.
        ListenerErrorMessage = exception.Message;
    }

    protected void StopAllListeners()
    {
        // Each listener is disposed before the list is emptied, so none is detached twice by a
        // later stop or Dispose.
        lock (_listeners)
        {
            foreach (var listener in _listeners)
            {
                listener.Dispose();
            }

            _listeners.Clear();
        }
    }

    public void Dispose()
    {
        StopAllListeners();
    }
}
