using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Everything about an object other than its fields, as a 17-byte value.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct ObjValue
{
    /// <summary>
    /// TypId starts right after the one-byte tag with no padding, giving 1 + 16 = 17 bytes.
    /// </summary>
    [FieldOffset(0)] public ValueTyp ValueTyp;
    [FieldOffset(1)] public Guid TypId;
}
