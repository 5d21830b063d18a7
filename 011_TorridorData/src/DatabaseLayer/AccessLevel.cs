namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What access an object or a field grants.
/// </summary>
public enum AccessLevel : byte
{
    /// <summary>
    /// Full is Read and Edit together, so levels can be tested as flags.
    /// </summary>
    None = 0x00,
    Read = 0x01,
    Edit = 0x02,
    Full = 0x03,

    // Other names callers give the same values.
    No = None, Revert = None, View = Read, List = Read, ReadWrite = Full,
}
