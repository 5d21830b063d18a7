namespace Torridor.Data.Model;

/// <summary>
/// Which kind of reference is supported.
/// </summary>
public enum ReferenceSupport
{
    /// <summary>
    /// Single covers both mandatory and optional single references.
    /// </summary>
    Single,
    Multiple,

    // Other names callers give the same values.
    Singular = Single, Multi = Multiple,
}
