/*
 * Forwards posted and sent work to the parent context only while this scope and every scope above
 * it are alive. Each callback is wrapped in Run, which checks again when it executes and makes
 * this context current, so awaits inside it come back through the scope. RunAsync starts a task
 * with this context current and hands it to the client to observe. Without an explicit activity,
 * the parent scope's activity is inherited.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Torridor.Diagnostics;

namespace Torridor.Ui.Host;

internal sealed class ScopeSynchronizationContext : SynchronizationContext
{
    private SynchronizationContext _parent;
    private bool _ended;

    public ScopeSynchronizationContext(
        SynchronizationContext parent,
        Activity? activity = null)
    {
        this._parent = parent;
        this.Activity = activity ?? (_parent as ScopeSynchronizationContext)?.Activity;
    }

    public Activity? Activity { get; }

    public bool IsAlive => !_ended && (_parent as ScopeSynchronizationContext)?.IsAlive != false;

    public void End()
    {
        _ended = true;
    }

    public override void Post(SendOrPostCallback d, object? state)
    {
        if (IsAlive)
            _parent.Post(Run, (d, state));
    }

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsAlive)
            _parent.Send(Run, (d, state));
    }

    /// <summary>
    /// Returning this means every copy shares the same ended flag.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    public Restore Enter()
    {
        var previous = Current;
        SetSynchronizationContext(this);
        return new Restore(previous);
    }

    public readonly struct Restore(SynchronizationContext? previous) : IDisposable
    {
        private readonly SynchronizationContext? _previous = previous;

        public void Dispose()
        {
            SetSynchronizationContext(_previous);
        }
    }

    public void RunAsync(Func<Task> action)
    {
        using var restore = Enter();
        ClientData.Observe(ClientData.Invoke(action), null);
    }

    private void Run(object? callback)
    {
        // The scope may have ended between posting and running, so the callback is dropped.
        if (!IsAlive)
            return;
        var (d, state) = ((SendOrPostCallback, object?))callback!;
        using (Enter())
        {
            d(state);
        }
    }
}
