// Part of the small working replacement for SerializerFoundation (stubs/, see the README): writing
// MessagePack values (the format as its spec gives it) into any IWriteBuffer.
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

[assembly: InternalsVisibleTo("MessagePack")]

namespace SerializerFoundation;

public static class WriteBufferExtensions
{
    /// <summary>A reference to at least <paramref name="sizeHint"/> writable bytes; advance by what was written.</summary>
    public static ref byte GetReference<TWriteBuffer>(ref this TWriteBuffer buffer, int sizeHint)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct =>
        ref MemoryMarshal.GetReference(buffer.GetSpan(sizeHint));

    public static void WriteNil<TWriteBuffer>(ref this TWriteBuffer buffer)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    {
        buffer.GetReference(1) = Codes.Nil;
        buffer.Advance(1);
    }

    public static void WriteBoolean<TWriteBuffer>(ref this TWriteBuffer buffer, bool value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct =>
        buffer.Advance(Primitives.WriteBoolean(ref buffer.GetReference(1), value));

    public static void WriteInt32<TWriteBuffer>(ref this TWriteBuffer buffer, int value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct =>
        buffer.Advance(Primitives.WriteInt64(ref buffer.GetReference(9), value));

    public static void WriteInt64<TWriteBuffer>(ref this TWriteBuffer buffer, long value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct =>
        buffer.Advance(Primitives.WriteInt64(ref buffer.GetReference(9), value));

    public static void WriteUInt64<TWriteBuffer>(ref this TWriteBuffer buffer, ulong value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct =>
        buffer.Advance(Primitives.WriteUInt64(ref buffer.GetReference(9), value));

    public static void WriteDouble<TWriteBuffer>(ref this TWriteBuffer buffer, double value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    {
        var span = buffer.GetSpan(9);
        span[0] = Codes.Float64;
        BinaryPrimitives.WriteDoubleBigEndian(span[1..], value);
        buffer.Advance(9);
    }

    /// <summary>A null string is written as nil.</summary>
    public static void WriteString<TWriteBuffer>(ref this TWriteBuffer buffer, string? value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    {
        if (value is null)
        {
            buffer.WriteNil();
            return;
        }
        var length = Encoding.UTF8.GetByteCount(value);
        var span = buffer.GetSpan(length + 5);
        var header = Primitives.WriteHeader(span, length, Codes.FixStr, 31, Codes.Str8, Codes.Str16, Codes.Str32);
        Encoding.UTF8.GetBytes(value, span[header..]);
        buffer.Advance(header + length);
    }

    public static void WriteBinary<TWriteBuffer>(ref this TWriteBuffer buffer, ReadOnlySpan<byte> value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    {
        var span = buffer.GetSpan(value.Length + 5);
        var header = Primitives.WriteHeader(span, value.Length, 0, -1, Codes.Bin8, Codes.Bin16, Codes.Bin32);
        value.CopyTo(span[header..]);
        buffer.Advance(header + value.Length);
    }

    public static void WriteArrayHeader<TWriteBuffer>(ref this TWriteBuffer buffer, int count)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct =>
        buffer.Advance(Primitives.WriteHeader(buffer.GetSpan(5), count, Codes.FixArray, 15, 0, Codes.Array16, Codes.Array32));

    public static void WriteMapHeader<TWriteBuffer>(ref this TWriteBuffer buffer, int count)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct =>
        buffer.Advance(Primitives.WriteHeader(buffer.GetSpan(5), count, Codes.FixMap, 15, 0, Codes.Map16, Codes.Map32));

    /// <summary>An extension header: its type code and the length of the data that follows.</summary>
    public static void WriteExtensionHeader<TWriteBuffer>(ref this TWriteBuffer buffer, sbyte type, int length)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    {
        var span = buffer.GetSpan(6);
        var header = length switch
        {
            1 => Fixed(span, Codes.FixExt1),
            2 => Fixed(span, Codes.FixExt2),
            4 => Fixed(span, Codes.FixExt4),
            8 => Fixed(span, Codes.FixExt8),
            16 => Fixed(span, Codes.FixExt16),
            _ => Primitives.WriteHeader(span, length, 0, -1, Codes.Ext8, Codes.Ext16, Codes.Ext32),
        };
        span[header] = (byte)type;
        buffer.Advance(header + 1);

        static int Fixed(Span<byte> span, byte code)
        {
            span[0] = code;
            return 1;
        }
    }
}

/// <summary>The MessagePack format's type codes.</summary>
static class Codes
{
    public const byte FixMap = 0x80, FixArray = 0x90, FixStr = 0xa0, Nil = 0xc0, False = 0xc2, True = 0xc3;
    public const byte Bin8 = 0xc4, Bin16 = 0xc5, Bin32 = 0xc6, Ext8 = 0xc7, Ext16 = 0xc8, Ext32 = 0xc9;
    public const byte Float32 = 0xca, Float64 = 0xcb, UInt8 = 0xcc, UInt16 = 0xcd, UInt32 = 0xce, UInt64 = 0xcf;
    public const byte Int8 = 0xd0, Int16 = 0xd1, Int32 = 0xd2, Int64 = 0xd3;
    public const byte FixExt1 = 0xd4, FixExt2 = 0xd5, FixExt4 = 0xd6, FixExt8 = 0xd7, FixExt16 = 0xd8;
    public const byte Str8 = 0xd9, Str16 = 0xda, Str32 = 0xdb, Array16 = 0xdc, Array32 = 0xdd, Map16 = 0xde, Map32 = 0xdf;
    public const byte NegativeFixInt = 0xe0;
}

/// <summary>Encoders that write at a reference and return the bytes they wrote (MessagePackPrimitives hands on to these).</summary>
static class Primitives
{
    public static int WriteBoolean(ref byte destination, bool value)
    {
        destination = value ? Codes.True : Codes.False;
        return 1;
    }

    /// <summary>The shortest encoding of the integer: at most nine bytes.</summary>
    public static int WriteInt64(ref byte destination, long value)
    {
        if (value >= 0) return WriteUInt64(ref destination, (ulong)value);
        if (value >= -32)
        {
            destination = unchecked((byte)value);
            return 1;
        }
        var span = MemoryMarshal.CreateSpan(ref destination, 9);
        if (value >= sbyte.MinValue)
        {
            span[0] = Codes.Int8;
            span[1] = unchecked((byte)value);
            return 2;
        }
        if (value >= short.MinValue)
        {
            span[0] = Codes.Int16;
            BinaryPrimitives.WriteInt16BigEndian(span[1..], (short)value);
            return 3;
        }
        if (value >= int.MinValue)
        {
            span[0] = Codes.Int32;
            BinaryPrimitives.WriteInt32BigEndian(span[1..], (int)value);
            return 5;
        }
        span[0] = Codes.Int64;
        BinaryPrimitives.WriteInt64BigEndian(span[1..], value);
        return 9;
    }

    public static int WriteUInt64(ref byte destination, ulong value)
    {
        if (value <= 0x7f)
        {
            destination = (byte)value;
            return 1;
        }
        var span = MemoryMarshal.CreateSpan(ref destination, 9);
        if (value <= byte.MaxValue)
        {
            span[0] = Codes.UInt8;
            span[1] = (byte)value;
            return 2;
        }
        if (value <= ushort.MaxValue)
        {
            span[0] = Codes.UInt16;
            BinaryPrimitives.WriteUInt16BigEndian(span[1..], (ushort)value);
            return 3;
        }
        if (value <= uint.MaxValue)
        {
            span[0] = Codes.UInt32;
            BinaryPrimitives.WriteUInt32BigEndian(span[1..], (uint)value);
            return 5;
        }
        span[0] = Codes.UInt64;
        BinaryPrimitives.WriteUInt64BigEndian(span[1..], value);
        return 9;
    }

    /// <summary>
    /// A length header: the fix form when the length fits <paramref name="fixMax"/> (-1: there is none),
    /// else the 8-bit form (code 0: there is none), the 16-bit or the 32-bit form.
    /// </summary>
    public static int WriteHeader(Span<byte> span, int length, byte fixCode, int fixMax, byte code8, byte code16, byte code32)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        if (length <= fixMax)
        {
            span[0] = (byte)(fixCode | length);
            return 1;
        }
        if (code8 != 0 && length <= byte.MaxValue)
        {
            span[0] = code8;
            span[1] = (byte)length;
            return 2;
        }
        if (length <= ushort.MaxValue)
        {
            span[0] = code16;
            BinaryPrimitives.WriteUInt16BigEndian(span[1..], (ushort)length);
            return 3;
        }
        span[0] = code32;
        BinaryPrimitives.WriteUInt32BigEndian(span[1..], (uint)length);
        return 5;
    }
}
