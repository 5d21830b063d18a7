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

    Multiple,

    // Other names callers give the same values.
    ExactlyOne = SingleMandatory, One = SingleMandatory, Strong = SingleMandatory, ManyToOne = SingleMandatory,
    OneOrNone = SingleOptional, OptionalOne = SingleOptional,
    Many = Multiple, Multi = Multiple, Asoc = Multiple, LINK = Multiple, ListLink = Multiple, Mixed = Multiple, Object = Multiple,
    DeleteCrossDataset = Multiple,
}
