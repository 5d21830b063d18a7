namespace Torridor.Data.Model;

/// <summary>
/// The three kinds of fields an entity may have.
/// </summary>
public enum FieldKind
{
    /// <summary>
    /// Only a Value field has a FieldSize.
    /// </summary>
    Value,
    SingleReference,
    MultipleReference
}
