using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The L1 key of one field of an object.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct L1FldKey
{
    /// <summary>
    /// Packed so the key is exactly 33 bytes, with Kind first as in every L1 key.
    /// </summary>
    public L1Kind Kind;
    public Guid ObjId;
    public Guid FldId;
}
