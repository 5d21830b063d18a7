namespace Torridor.Data.Predicates;

/// <summary>
/// How a path is used.
/// </summary>
internal enum PathUseKind : byte
{
    /// <summary>
    /// Read only reads along the path; Call invokes at its end.
    /// </summary>
    Read,
    Call,

    // Other names callers give the same values.
    Field = Read, PredicateCall = Call,
}
