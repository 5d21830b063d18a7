namespace RalnoNia.Debugging;

/// <summary>
/// Thrown by PgDebug.Panic: the library found its own state broken, or a caller broke a rule.
/// </summary>
public class PgPanicException(string message) : Exception(message);

public static class PgDebug
{
    public static void Panic(string message)
    {
        throw new PgPanicException(message);
    }

    public static void RuntimeAssert(bool condition, string message)
    {
        if (!condition)
            Panic("Assertion failed: " + message);
    }
}
