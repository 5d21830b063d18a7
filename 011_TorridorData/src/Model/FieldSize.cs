namespace Torridor.Data.Model;

/// <summary>
/// Whether a value field occupies a fixed number of bytes regardless of the content.
/// </summary>
public enum FieldSize
{
    /// <summary>
    /// A Static field's length is known from its type alone.
    /// </summary>
    Static,
    Dynamic,
}
