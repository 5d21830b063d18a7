namespace Torridor.Data.Predicates;

/// <summary>
/// A comparison operator of a path expression.
/// </summary>
public enum CompareOp
{
    /// <summary>
    /// The order of members is part of each value's number.
    /// </summary>
    Equals,
    NotEquals,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,

    // Other names callers give the same values.
    Eq = Equals, NotEq = NotEquals,
}
