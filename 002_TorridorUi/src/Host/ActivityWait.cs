namespace Torridor.Ui.Host;

/// <summary>An announcement of outstanding work for the activity panel.</summary>
public readonly record struct ActivityWait(string Status, WaitKind Kind);

/// <summary>
/// A cancellable unit of work with its outstanding waits. Beginning a wait after the activity is cancelled
/// throws.
/// </summary>
public sealed class Activity
{
    public readonly string Title;
    public readonly string Icon;
    /// <summary>
    /// Kept as a stack of waits; End removes the last matching entry, so duplicate waits may
    /// coexist.
    /// </summary>
    public readonly List<ActivityWait> Waits = [];
    public readonly int Id;

    private readonly CancellationTokenSource _cancellation = new();
    internal ScopeSynchronizationContext Scope;

    // The number of runs currently inside this activity's scope; Current reports the activity only while
    // it is positive.
    internal int Runs;

    // When the waits last emptied. A wait beginning within 0.3 s of that continues the earlier busy span
    // rather than starting a new one.
    private long _idleSince;

    public Activity(int id, string title, string icon)
    {
        Title = title;
        Icon = icon;
        Id = id;
    }

    /// <summary>The timestamp at which the current busy span began.</summary>
    public long BusySince { get; private set; }

    /// <summary>This activity's own cancellation token, for forwarding to requests it issues.</summary>
    public CancellationToken Cancellation => _cancellation.Token;

    /// <summary>The innermost run's activity, for forwarding into GUI state and requests.</summary>
    public static Activity? Current =>
        SynchronizationContext.Current is ScopeSynchronizationContext scope &&
        scope.Activity is { Runs: > 0 } current
            ? current
            : null;

    /// <summary>
    /// After Cancel, any later Begin throws; waits already begun stay until they are ended.
    /// </summary>
    public void Cancel() => _cancellation.Cancel();

    public ActivityWaitScope Begin(ActivityWait wait) => Begin(wait, false);

    /// <summary>Begins a wait, optionally also sweeping this activity when it ends.</summary>
    internal ActivityWaitScope Begin(ActivityWait wait, bool ownsActivity)
    {
        // The check runs before a wait is recorded, so a cancelled activity never gains a new
        // wait.
        _cancellation.Token.ThrowIfCancellationRequested();
        // With _idleSince still 0, the elapsed time is large, so the first wait always starts a
        // busy span. A wait starting within 0.3 s of going idle keeps the old BusySince.
        if (Waits.Count == 0 && ClientData.Time.GetElapsedTime(_idleSince).TotalSeconds > 0.3)
        {
            BusySince = ClientData.Time.GetTimestamp();
        }

        Waits.Add(wait);
        return new(this, wait, ownsActivity);
    }

    internal void End(ActivityWait wait)
    {
        // LastIndexOf returns -1 for a wait that is not present, and RemoveAt then throws; each
        // wait must be ended once.
        Waits.RemoveAt(Waits.LastIndexOf(wait));
        if (Waits.Count == 0)
        {
            _idleSince = ClientData.Time.GetTimestamp();
        }
    }
}
