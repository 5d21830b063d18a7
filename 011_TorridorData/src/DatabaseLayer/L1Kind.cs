namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What an L1 key addresses.
/// </summary>
internal enum L1Kind : byte
{
    /// <summary>The object's type identifier.</summary>
    TypId,

    /// <summary>One field's current bytes.</summary>
    FldValue,

    /// <summary>The single link of a single reference.</summary>
    SingleAso,

    /// <summary>
    /// One position of a multiple reference.
    /// </summary>
    AsoStep,

    /// <summary>
    /// The number of links of a multiple reference.
    /// </summary>
    AsoCount
}
