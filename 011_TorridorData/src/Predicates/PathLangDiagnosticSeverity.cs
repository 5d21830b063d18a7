namespace Torridor.Data.Predicates;

/// <summary>
/// How serious a diagnostic on a path is.
/// </summary>
public enum PathLangDiagnosticSeverity : byte
{
    /// <summary>
    /// Warning is zero and so the default.
    /// </summary>
    Warning,
    Error
}
