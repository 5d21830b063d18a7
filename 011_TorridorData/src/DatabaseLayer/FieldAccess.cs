namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What a field can be used for.
/// </summary>
public enum FieldAccess : byte
{
    /// <summary>
    /// The values are ordered, so a larger value grants more access.
    /// </summary>
    None,

    /// <summary>
    /// The field may be read.
    /// </summary>
    Read,

    /// <summary>
    /// The field may be both read and written.
    /// </summary>
    Edit,

    // Other names callers give the same values.
    No = None, NoAccess = None, View = Read, ReadOnly = Read, ReadWrite = Edit,
}
