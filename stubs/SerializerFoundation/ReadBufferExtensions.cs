// Part of the small working replacement for SerializerFoundation (stubs/, see the README): reading
// MessagePack values (the format as its spec gives it) from any IReadBuffer.
using System.Buffers.Binary;
using System.Text;

namespace SerializerFoundation;

public static class ReadBufferExtensions
{
    /// <summary>Consumes a nil and returns true, or leaves anything else unread.</summary>
    public static bool TryReadNil<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        if (buffer.Peek(1)[0] != Codes.Nil) return false;
        buffer.Advance(1);
        return true;
    }

    public static bool ReadBoolean<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var code = buffer.Peek(1)[0];
        if (code is not (Codes.True or Codes.False)) throw Unexpected(code, "a boolean");
        buffer.Advance(1);
        return code == Codes.True;
    }

    public static int ReadInt32<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var value = buffer.ReadInt64();
        return value is >= int.MinValue and <= int.MaxValue ? (int)value : throw Overflow(value, "an Int32");
    }

    public static long ReadInt64<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var value = buffer.ReadInteger(out var negative);
        return negative || value <= long.MaxValue ? (long)value : throw Overflow(value, "an Int64");
    }

    public static ulong ReadUInt64<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var value = buffer.ReadInteger(out var negative);
        return negative ? throw Overflow((long)value, "a UInt64") : value;
    }

    public static double ReadDouble<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var code = buffer.Peek(1)[0];
        if (code == Codes.Float64)
        {
            var value = BinaryPrimitives.ReadDoubleBigEndian(buffer.Peek(9)[1..]);
            buffer.Advance(9);
            return value;
        }
        if (code == Codes.Float32)
        {
            var value = BinaryPrimitives.ReadSingleBigEndian(buffer.Peek(5)[1..]);
            buffer.Advance(5);
            return value;
        }
        var integer = buffer.ReadInteger(out var negative);
        return negative ? (long)integer : integer;
    }

    /// <summary>A nil reads as null.</summary>
    public static string? ReadString<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        if (buffer.TryReadNil()) return null;
        var code = buffer.Peek(1)[0];
        var (header, length) = code switch
        {
            >= Codes.FixStr and <= 0xbf => (1, code & 0x1f),
            Codes.Str8 or Codes.Str16 or Codes.Str32 => buffer.ReadLength(code - Codes.Str8),
            _ => throw Unexpected(code, "a string"),
        };
        var value = Encoding.UTF8.GetString(buffer.Peek(header + length).Slice(header, length));
        buffer.Advance(header + length);
        return value;
    }

    /// <summary>Reads a bin header and returns the length of the bytes that follow it, which stay unread.</summary>
    public static int ReadBinHeader<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var code = buffer.Peek(1)[0];
        if (code is not (Codes.Bin8 or Codes.Bin16 or Codes.Bin32)) throw Unexpected(code, "binary data");
        var (header, length) = buffer.ReadLength(code - Codes.Bin8);
        buffer.Advance(header);
        buffer.Peek(length);
        return length;
    }

    public static int ReadArrayHeader<TReadBuffer>(ref this TReadBuffer buffer, ref DeserializeState state)
        where TReadBuffer : struct, IReadBuffer, allows ref struct =>
        buffer.ReadCollectionHeader(Codes.FixArray, Codes.Array16, "an array", 1);

    public static int ReadMapHeader<TReadBuffer>(ref this TReadBuffer buffer, ref DeserializeState state)
        where TReadBuffer : struct, IReadBuffer, allows ref struct =>
        buffer.ReadCollectionHeader(Codes.FixMap, Codes.Map16, "a map", 2);

    /// <summary>Reads an extension header: its type code and the length of the data that follows, which stays unread.</summary>
    public static (sbyte Type, int Length) ReadExtensionHeader<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var code = buffer.Peek(1)[0];
        var (header, length) = code switch
        {
            >= Codes.FixExt1 and <= Codes.FixExt16 => (1, 1 << (code - Codes.FixExt1)),
            >= Codes.Ext8 and <= Codes.Ext32 => buffer.ReadLength(code - Codes.Ext8),
            _ => throw Unexpected(code, "an extension"),
        };
        var type = (sbyte)buffer.Peek(header + 1)[header];
        buffer.Advance(header + 1);
        buffer.Peek(length);
        return (type, length);
    }

    /// <summary>Consumes one whole value, with everything nested in it.</summary>
    public static void Skip<TReadBuffer>(ref this TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var state = new DeserializeState();
        for (long values = 1; values > 0; values--)
        {
            var code = buffer.Peek(1)[0];
            switch (code)
            {
                case <= 0x7f or >= Codes.NegativeFixInt or Codes.Nil or Codes.False or Codes.True:
                    buffer.Advance(1);
                    break;
                case >= Codes.FixMap and <= 0x8f or Codes.Map16 or Codes.Map32:
                    values += 2L * buffer.ReadMapHeader(ref state);
                    break;
                case >= Codes.FixArray and <= 0x9f or Codes.Array16 or Codes.Array32:
                    values += buffer.ReadArrayHeader(ref state);
                    break;
                case >= Codes.FixStr and <= 0xbf:
                    buffer.Consume(1 + (code & 0x1f));
                    break;
                case Codes.Str8 or Codes.Str16 or Codes.Str32:
                    buffer.ConsumeWithLength(code - Codes.Str8);
                    break;
                case Codes.Bin8 or Codes.Bin16 or Codes.Bin32:
                    buffer.ConsumeWithLength(code - Codes.Bin8);
                    break;
                case >= Codes.Ext8 and <= Codes.Ext32 or >= Codes.FixExt1 and <= Codes.FixExt16:
                    buffer.Consume(buffer.ReadExtensionHeader().Length);
                    break;
                case Codes.Float32 or Codes.Float64:
                    buffer.Consume(code == Codes.Float32 ? 5 : 9);
                    break;
                case >= Codes.UInt8 and <= Codes.Int64:
                    buffer.ReadInteger(out _);
                    break;
                default:
                    throw Unexpected(code, "a value");
            }
        }
    }

    static int ReadCollectionHeader<TReadBuffer>(ref this TReadBuffer buffer, byte fixCode, byte code16, string what, int bytesPerEntry)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var code = buffer.Peek(1)[0];
        int header, count;
        if ((code & 0xf0) == fixCode) (header, count) = (1, code & 0x0f);
        else if (code == code16 || code == code16 + 1) (header, count) = buffer.ReadLength(code - code16 + 1);
        else throw Unexpected(code, what);
        buffer.Advance(header);
        // Every entry takes at least one byte, so a count past what remains cannot be true.
        if ((long)count * bytesPerEntry > buffer.BytesRemaining) throw EndOfData();
        return count;
    }

    /// <summary>The header length and the length it gives, for a 8-bit (size 0), 16-bit (1) or 32-bit (2) length.</summary>
    static (int Header, int Length) ReadLength<TReadBuffer>(ref this TReadBuffer buffer, int size)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var span = buffer.Peek(1 + (1 << size))[1..];
        long length = size switch
        {
            0 => span[0],
            1 => BinaryPrimitives.ReadUInt16BigEndian(span),
            _ => BinaryPrimitives.ReadUInt32BigEndian(span),
        };
        return length <= int.MaxValue ? (1 + (1 << size), (int)length) : throw EndOfData();
    }

    static void ConsumeWithLength<TReadBuffer>(ref this TReadBuffer buffer, int size)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var (header, length) = buffer.ReadLength(size);
        buffer.Consume(header + length);
    }

    static void Consume<TReadBuffer>(ref this TReadBuffer buffer, int count)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        buffer.Peek(count);
        buffer.Advance(count);
    }

    /// <summary>Any integer encoding; a negative value comes back as its two's complement.</summary>
    static ulong ReadInteger<TReadBuffer>(ref this TReadBuffer buffer, out bool negative)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var code = buffer.Peek(1)[0];
        negative = code >= Codes.NegativeFixInt;
        if (code <= 0x7f || negative)
        {
            buffer.Advance(1);
            return unchecked((ulong)(sbyte)code);
        }
        var size = code switch
        {
            Codes.UInt8 or Codes.Int8 => 1,
            Codes.UInt16 or Codes.Int16 => 2,
            Codes.UInt32 or Codes.Int32 => 4,
            Codes.UInt64 or Codes.Int64 => 8,
            _ => throw Unexpected(code, "an integer"),
        };
        var span = buffer.Peek(1 + size)[1..];
        ulong value;
        if (code >= Codes.Int8)
        {
            long signed = size switch
            {
                1 => (sbyte)span[0],
                2 => BinaryPrimitives.ReadInt16BigEndian(span),
                4 => BinaryPrimitives.ReadInt32BigEndian(span),
                _ => BinaryPrimitives.ReadInt64BigEndian(span),
            };
            negative = signed < 0;
            value = unchecked((ulong)signed);
        }
        else
        {
            value = size switch
            {
                1 => span[0],
                2 => BinaryPrimitives.ReadUInt16BigEndian(span),
                4 => BinaryPrimitives.ReadUInt32BigEndian(span),
                _ => BinaryPrimitives.ReadUInt64BigEndian(span),
            };
        }
        buffer.Advance(1 + size);
        return value;
    }

    /// <summary>At least <paramref name="count"/> unread bytes, or the data ends too soon.</summary>
    static ReadOnlySpan<byte> Peek<TReadBuffer>(ref this TReadBuffer buffer, int count)
        where TReadBuffer : struct, IReadBuffer, allows ref struct =>
        buffer.TryGetSpan(count, out var span) ? span : throw EndOfData();

    internal static InvalidDataException EndOfData() => new("The data ends before the value does.");

    static InvalidDataException Unexpected(byte code, string what) =>
        new($"Expected {what} but found MessagePack code 0x{code:x2}.");

    static InvalidDataException Overflow(object value, string what) => new($"{value} does not fit {what}.");
}
