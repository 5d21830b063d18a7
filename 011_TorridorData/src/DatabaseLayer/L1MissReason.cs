namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Why a key was missed.
/// </summary>
internal enum L1MissReason : byte
{
    /// <summary>
    /// None is the default, meaning the key was not missed.
    /// </summary>
    None,

    DataChanged,

    StaleVersion,

    NoRecording,

    SequenceChanged
}
