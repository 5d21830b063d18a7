namespace Torridor.Data;

/// <summary>
/// The three kinds of entity reference.
/// </summary>
public enum RefType
{
    /// <summary>
    /// The two single kinds differ only in whether the link may be empty.
    /// </summary>
    SingleMandatory,

    SingleOptional,

    Multiple
}
