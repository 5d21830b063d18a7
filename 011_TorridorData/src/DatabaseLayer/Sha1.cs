/*
 * Computes a 20-byte SHA-1 digest of a byte span. The message is first padded into one buffer, on
 * the stack up to 1024 bytes and on the heap above that. It is then processed in 64-byte blocks,
 * each updating five running state words, which are finally written big-endian into the
 * destination.
 */
using System.Buffers.Binary;
using System.Numerics;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
///     SHA-1 implementation that avoids heap allocations for short payloads.
/// </summary>
internal static class Sha1
{
    public const int HashSizeInBytes = 20;

    /// <summary>
    /// destination needs at least HashSizeInBytes bytes; a shorter span makes the final
    /// BinaryPrimitives writes throw.
    /// </summary>
    public static void HashData(ReadOnlySpan<byte> source, Span<byte> destination)
    {
        // https://en.wikipedia.org/wiki/SHA-1#SHA-1_pseudocode
        var h0 = 0x67452301U;
        var h1 = 0xEFCDAB89U;
        var h2 = 0x98BADCFEU;
        var h3 = 0x10325476U;
        var h4 = 0xC3D2E1F0U;

        // Example: 55 bytes give 64, since 55 bytes plus the 0x80 marker plus 8 length bytes fill
        // one block; 56 bytes give 128, and an empty input gives 64.
        var paddedLength = (source.Length + 8 + 64) / 64 * 64; // What we need + mandatory padding data size + rest until multiple of 64-Byte (512 bit) chunk
        var padded = paddedLength <= 1024 ? stackalloc byte[paddedLength] : new byte[paddedLength];
        // Zeroes the bytes between the 0x80 marker and the length, however the buffer was
        // allocated.
        padded.Clear();
        source.CopyTo(padded);
        padded[source.Length] = 0b1000_0000;
        // Message length in bits, big-endian, in the last eight bytes.
        BinaryPrimitives.WriteUInt64BigEndian(padded[^8..], (ulong)source.Length * 8);

        int w;
        Span<uint> m = stackalloc uint[80];
        for (var i = 0; i < paddedLength; i += 64)
        {
            for (w = 0; w < 16; w++)
            {
                m[w] = BinaryPrimitives.ReadUInt32BigEndian(padded[(i + w * 4)..]);
            }

            // Expands the block's 16 words into the 80-word schedule.
            for (w = 16; w < 80; w++)
            {
                m[w] = BitOperations.RotateLeft(m[w - 3] ^ m[w - 8] ^ m[w - 14] ^ m[w - 16], 1);
            }

            var a = h0;
            var b = h1;
            var c = h2;
            var d = h3;
            var e = h4;

            for (w = 0; w < 80; w += 1)
            {
                uint f, k;

                // Rounds 0 to 19 use the choose function, rounds 40 to 59 majority and the others
                // parity, each group with its own constant.
                if (w is >= 0 and <= 19)
                {
                    f = (b & c) | (~b & d);
                    k = 0x5A827999;
                }
                else if (w is >= 20 and <= 39)
                {
                    f = b ^ c ^ d;
                    k = 0x6ED9EBA1;
                }
                else if (w is >= 40 and <= 59)
                {
                    f = (b & c) | (b & d) | (c & d);
                    k = 0x8F1BBCDC;
                }
                else
                {
                    f = b ^ c ^ d;
                    k = 0xCA62C1D6;
                }

                var temp = BitOperations.RotateLeft(a, 5) + f + e + k + m[w];
                e = d;
                d = c;
                c = BitOperations.RotateLeft(b, 30);
                b = a;
                a = temp;
            }

            // Each block's result is added into the running state, wrapping modulo 2^32.
            h0 += a;
            h1 += b;
            h2 += c;
            h3 += d;
            h4 += e;
        }

        BinaryPrimitives.WriteUInt32BigEndian(destination, h0);
        BinaryPrimitives.WriteUInt32BigEndian(destination[4..], h1);
        BinaryPrimitives.WriteUInt32BigEndian(destination[8..], h2);
        BinaryPrimitives.WriteUInt32BigEndian(destination[12..], h3);
        BinaryPrimitives.WriteUInt32BigEndian(destination[16..], h4);
    }
}
