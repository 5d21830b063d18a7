namespace Torridor.Diagnostics;

/// <summary>
/// What a logged message is about. <see cref="Logging.LogFlags"/> holds the kinds that are written.
/// </summary>
[Flags]
public enum LogFlags
{
    None = 0,
    Err = 1 << 0,
    Error = Err,
    ERROR = Err,
    WARNING = 1 << 1,
    Info = 1 << 2,
    Infrequent = 1 << 3,
    Incomplete = 1 << 4,
    Falsified = 1 << 5,
    UserError = 1 << 6,
    Debug = 1 << 7,
    Critical = 1 << 8,
}

/// <summary>
/// The process's log: messages go to standard error when their kind is among <see cref="LogFlags"/>.
/// </summary>
public static class Logging
{
    public static LogFlags LogFlags { get; set; } = LogFlags.Err | LogFlags.Critical;

    public static void Log(LogFlags flags, string message)
    {
        if ((LogFlags & flags) == 0)
            return;
        Console.Error.WriteLine($"[{flags}] {message}");
    }

    public static void LogException(Exception exception) => Log(LogFlags.Err, exception.ToString());

    /// <summary>
    /// Called where the code meets a state that should not occur: logs where, and breaks into an
    /// attached debugger.
    /// </summary>
    public static void WaitForDebugger()
    {
        Log(LogFlags.Critical, $"Unexpected state, waiting for a debugger:{Environment.NewLine}{Environment.StackTrace}");
        if (System.Diagnostics.Debugger.IsAttached)
            System.Diagnostics.Debugger.Break();
    }
}
