namespace Torridor.Data.Predicates;

/// <summary>
/// What a <see cref="PathNode" /> is.
/// </summary>
internal enum PathNodeKind : byte
{
    /// <summary>
    /// And, Or and Not combine other nodes through Left and Right.
    /// </summary>
    And,
    Or,
    Not,
    Path,
    Call,
    Compare,
    LinkCompare,
    CurrentUser,
    TypeTest,
    FieldFilter,
    LinkFieldFilter,
    FullText,
    Id,
    HasReference,

    // Other names callers give the same values.
    Root = Path, Field = Compare, Link = LinkCompare, IsType = TypeTest, PredicateCall = Call,
}
