using System.Diagnostics;

namespace Torridor.Diagnostics;

/// <summary>
/// Named trace events. An event lasts from its Begin call until its scope is disposed; each ended
/// event is written to the log as a <see cref="LogFlags.Debug"/> message with its thread and duration.
/// </summary>
public static class Systrace
{
    public static BeginEventScope BeginEvent(string name) => new(name);

    /// An event that may end on another thread than the one it began on.
    public static AsyncEventScope BeginAsync(string name) => new(name);

    internal static void End(string kind, string name, long started) =>
        Logging.Log(LogFlags.Debug,
            $"{kind} {PerfTraceThread.Name} {name}: {Stopwatch.GetElapsedTime(started).TotalMilliseconds:0.###} ms");
}

public readonly struct BeginEventScope(string name) : IDisposable
{
    private readonly long _started = Stopwatch.GetTimestamp();

    public void Dispose() => Systrace.End("event", name, _started);
}

public readonly struct AsyncEventScope(string name) : IDisposable
{
    private readonly long _started = Stopwatch.GetTimestamp();

    public void Dispose() => Systrace.End("async", name, _started);
}

/// <summary>
/// Names the current thread in trace events.
/// </summary>
public static class PerfTraceThread
{
    [ThreadStatic] private static string? _name;

    public static string Name => _name ?? Thread.CurrentThread.Name ?? $"Thread{Environment.CurrentManagedThreadId}";

    public static void InitializeThisThread(string name) => _name = name;
}

/// <summary>
/// Measures a named piece of work, as a trace event.
/// </summary>
public static class Profiling
{
    public static BeginEventScope Measure(string name) => new(name);
}
