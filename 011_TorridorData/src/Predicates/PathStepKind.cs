namespace Torridor.Data.Predicates;

/// <summary>
/// What a <see cref="PathStep" /> is.
/// </summary>
internal enum PathStepKind : byte
{
    /// <summary>
    /// Repeat opens a loop that continues until its matching RepeatEnd.
    /// </summary>
    Reference,
    Repeat,
    RepeatEnd,

    // Other names callers give the same values.
    Aso = Reference, Relay = Reference, Step = Reference,
}
