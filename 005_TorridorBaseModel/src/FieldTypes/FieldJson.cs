using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Torridor.BaseModel.FieldTypes;

internal static class FieldJson
{
    // The raw stored bytes of an unmanaged value.
    public static byte[] Bytes<T>(T value)
        where T : unmanaged
    {
        // The array is exactly the size of T, e.g. 16 bytes for a Guid or 8 for a long.
        byte[] bytes = new byte[Unsafe.SizeOf<T>()];
        MemoryMarshal.Write(bytes, ref value);
        return bytes;
    }
}
