namespace Torridor.Data.Guest;

/// <summary>
/// How a scalar filter carries its comparison across the guest boundary.
/// </summary>
internal enum IndexLookupKind
{
    /// <summary>
    /// Exact matches one value, Prefix the start of one, and Range the bounds given.
    /// </summary>
    Exact,
    Prefix,
    Range
}
