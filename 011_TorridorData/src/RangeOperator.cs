namespace Torridor.Data;

/// <summary>
/// How a range of a scalar field is limited.
/// </summary>
public enum RangeOperator
{
    /// <summary>
    /// Equal and Between are the only two operators that use both a start and an end.
    /// </summary>
    Equal,
    Between,

    /// <summary>
    /// Greater than or equal to the start.
    /// </summary>
    AtLeast,

    /// <summary>
    /// Less than or equal to the end.
    /// </summary>
    AtMost
}
