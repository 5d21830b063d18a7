namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// How serious a problem found in a dump is.
/// </summary>
internal enum JsonDumpIssueSeverity
{
    /// <summary>
    /// Warning comes before Error, so severities compare in order.
    /// </summary>
    Warning,
    Error
}
