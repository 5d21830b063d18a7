using System.Collections.Concurrent;

namespace Torridor.Client.AppLifetime;

internal class RalnoNiaSynchronizationContext : SynchronizationContext
{
    public volatile Action? Wake;
    private readonly ConcurrentQueue<WorkItem> _queue = new();
    /// <summary>
    /// Captured at construction, so the context must be created on the UI thread.
    /// </summary>
    private readonly int _mainThreadId = Environment.CurrentManagedThreadId;
    public override string ToString() => "Torridor synchronization context";

    public override void Post(SendOrPostCallback d, object? state)
    {
        _queue.Enqueue(new WorkItem(d, state));
        // Wakes the UI loop so posted work runs without waiting for the next input.
        Wake?.Invoke();
    }
    public override void Send(SendOrPostCallback d, object? state)
    {
        // On the UI thread the callback runs inline; waiting for the queue would deadlock.
        if (Environment.CurrentManagedThreadId == _mainThreadId)
        {
            d(state);
            return;
        }
        using var completed = new ManualResetEventSlim();
        Exception? exception = null;
        Post(state =>
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    exception = e;
                }
                finally
                {
                    completed.Set();
                }
            },
            state);
        completed.Wait();
        // The callback's exception is rethrown on the sending thread; its original stack trace is
        // replaced.
        if (exception is not null) throw exception;
    }

    public bool HasPendingWork => !_queue.IsEmpty;

    /// Runs everything queued when called, so work posted while running is left for the
    /// next pass.
    /// Whether anything was queued (so it ran this pass).
    public bool RunPendingWork()
    {
        // Count is fixed first so callbacks that post more work can't keep this loop running.
        var count = _queue.Count;
        for (var i = 0; i < count && _queue.TryDequeue(out var item); i++)
        {
            item.Callback(item.State);
        }
        return count > 0;
    }
}

internal record struct WorkItem(SendOrPostCallback Callback, object? State);
