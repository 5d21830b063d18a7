namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What a write does to an object whose identifier is already taken.
/// </summary>
internal enum ExistingObjectBehavior
{
    /// <summary>
    /// Skip is the default, so an import leaves existing objects unchanged unless asked otherwise.
    /// </summary>
    Skip,

    Overwrite
}
