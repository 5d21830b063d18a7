namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Whether a value is added or modified, or deleted.
/// </summary>
internal enum ValueFlag : byte
{
    /// <summary>
    /// AddModify is zero, so an unset flag means the value is kept.
    /// </summary>
    AddModify,

    Delete
}
