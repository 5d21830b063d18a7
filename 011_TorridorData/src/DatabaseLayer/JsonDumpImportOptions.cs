namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What the user asked of an import.
/// </summary>
internal struct JsonDumpImportOptions
{
    /// <summary>
    /// The default, Skip, keeps objects already present.
    /// </summary>
    public ExistingObjectBehavior ExistingObjects;
}
