using Torridor.Diagnostics;

namespace Torridor.Tests;

/// <summary>Tests that change the process's log settings or standard error run one at a time.</summary>
[CollectionDefinition(nameof(ProcessLog), DisableParallelization = true)]
public sealed class ProcessLog;

/// <summary>The process's log, written to standard error as its flags allow.</summary>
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

    /// <summary>A message is written only when its flag is on.</summary>
    [Fact]
    public void AMessageIsWrittenOnlyWhenItsFlagIsOn()
    {
        Assert.Equal("", Capture(LogFlags.Err, () => Logging.Log(LogFlags.Info, "quiet")));
        Assert.Contains("loud", Capture(LogFlags.Err | LogFlags.Info, () => Logging.Log(LogFlags.Info, "loud")));
    }

    /// <summary>An exception is logged with its type and message.</summary>
    [Fact]
    public void AnExceptionIsLoggedWithItsMessage()
    {
        string written = Capture(LogFlags.Err, () => Logging.LogException(new InvalidOperationException("broken")));
        Assert.Contains("InvalidOperationException: broken", written);
    }
}
