namespace Torridor.Data;

/// <summary>
/// How a filter on a text field matches a value against the text given.
/// </summary>
public enum StringMatchType
{
    /// <summary>
    /// The value contains the text.
    /// </summary>
    Substring,

    /// <summary>
    /// The value is the text.
    /// </summary>
    Exact,

    /// <summary>
    /// Prefix, Postfix and Fuzzy have no comments here; their exact matching rules are defined
    /// where filters are applied.
    /// </summary>
    Prefix,
    Postfix,
    Fuzzy,

    // Other names callers give the same values.
    Contains = Substring, StartsWith = Prefix, EndsWith = Postfix, Is = Exact, Exactly = Exact,
}
