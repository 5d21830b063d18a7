namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What the user asked of an export.
/// </summary>
internal struct JsonDumpExportOptions
{
    /// <summary>
    /// Only affects how the export is laid out, not what it contains.
    /// </summary>
    public bool Indented;

    /// <summary>
    /// Fields left out of the export.
    /// </summary>
    public Guid[]? ExcludedFields;
}
