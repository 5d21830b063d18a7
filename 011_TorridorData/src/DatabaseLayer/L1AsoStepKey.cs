using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The L1 key of one position of a multiple reference.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct L1AsoStepKey
{
    /// <summary>
    /// Packed so the key is exactly 37 bytes: 1 for Kind, 16 for each identifier and 4 for Index.
    /// </summary>
    public L1Kind Kind;
    public Guid ObjId;
    public Guid FldId;
    public int Index;
}
