using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The L1 key of an object.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct L1ObjKey
{
    /// <summary>
    /// Packed so the key is exactly 17 bytes, sharing its layout prefix with the field keys.
    /// </summary>
    public L1Kind Kind;
    public Guid ObjId;
}
