namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The lengths of a key and value pair.
/// </summary>
internal struct Slot
{
    /// <summary>
    /// Only lengths are held; the bytes themselves live elsewhere.
    /// </summary>
    public int KeyLength;
    public int ValueLength;
}
