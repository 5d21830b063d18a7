namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// How seriously a rule's breach is taken.
/// </summary>
public enum Severity
{
    /// <summary>
    /// Only Error is treated as a breach that stops a save.
    /// </summary>
    Info,

    Warning,

    Error
}
