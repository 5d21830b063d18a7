namespace Torridor.Data.Querying;

/// <summary>
/// What an <see cref="ObjectQueryGroup" /> groups by.
/// </summary>
internal enum ObjectQueryGroupKind : byte
{
    /// <summary>
    /// Source, Value and Bucket say what was grouped on; Other collects what fits none of them.
    /// </summary>
    Source,
    Value,
    Bucket,
    Other
}
