using Torridor.Diagnostics;

namespace Torridor.Tests;

/// Tests that change the process's log settings or standard error run one at a time.
[CollectionDefinition(nameof(ProcessLog), DisableParallelization = true)]
public sealed class ProcessLog;

[Collection(nameof(ProcessLog))]
public sealed class LoggingTests
{
    private static string Capture(LogFlags enabled, Action action)
    {
        TextWriter error = Console.Error;
        LogFlags flags = Logging.LogFlags;
        StringWriter writer = new();
        Console.SetError(writer);
        Logging.LogFlags = enabled;
        try
        {
            action();
        }
        finally
        {
            Console.SetError(error);
            Logging.LogFlags = flags;
        }
        return writer.ToString();
    }

    [Fact]
    public void A_message_is_written_only_when_its_flag_is_on()
    {
        Assert.Equal("", Capture(LogFlags.Err, () => Logging.Log(LogFlags.Info, "quiet")));
        Assert.Contains("loud", Capture(LogFlags.Err | LogFlags.Info, () => Logging.Log(LogFlags.Info, "loud")));
        // The spellings callers use for errors are one flag.
        Assert.Contains("spelled", Capture(LogFlags.Err, () => Logging.Log(LogFlags.ERROR, "spelled")));
    }

    [Fact]
    public void An_exception_is_logged_with_its_message()
    {
        string written = Capture(LogFlags.Err, () => Logging.LogException(new InvalidOperationException("broken")));
        Assert.Contains("InvalidOperationException: broken", written);
    }

    [Fact]
    public void A_trace_event_is_written_when_its_scope_ends()
    {
        string written = Capture(LogFlags.Debug, () =>
        {
            PerfTraceThread.InitializeThisThread("TestThread");
            using (Systrace.BeginEvent("Outer"))
                Logging.Log(LogFlags.Debug, "inside");
        });
        // The event is written when it ends, after what was logged inside it.
        Assert.Matches(@"inside\s+\[Debug\] event TestThread Outer: [0-9.]+ ms", written);
    }
}
