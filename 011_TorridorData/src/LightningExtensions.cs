/*
 * Converts a LightningDB value into a Slice<byte> built from a pointer to its span's first byte
 * and the span's length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LightningDB;

namespace Torridor.Data;

internal static class LightningExtensions
{
    internal static unsafe Slice<byte> AsSlice(this MDBValue value)
    {
        var span = value.AsSpan();
        return new((byte*)Unsafe.AsPointer(ref MemoryMarshal.GetReference(span)),
            span.Length);
    }
}
