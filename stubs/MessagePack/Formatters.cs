// Part of a small working replacement for the MessagePack library, written from its callers
// (stubs/, see the README): the built-in formatters, for the member types the code's types use.
// Values are written as the MessagePack spec gives them; Guid as its 36-character string and
// DateTime as the timestamp extension (-1), in UTC, as MessagePack for C# writes them.
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using SerializerFoundation;

namespace MessagePack.Formatters;

/// <summary>The factory behind <see cref="MessagePackFormatterFactory.DotNetOptimizedAot"/>.</summary>
sealed class BuiltinFormatterFactory : MessagePackFormatterFactory
{
    public override object? CreateFormatter<TWriteBuffer, TReadBuffer>(Type type)
    {
        if (SourceGeneratedFormatterFactory.Instance.CreateFormatter<TWriteBuffer, TReadBuffer>(type) is { } generated)
            return generated;
        if (type == typeof(string)) return new StringFormatter<TWriteBuffer, TReadBuffer>();
        if (type == typeof(byte[])) return new ByteArrayFormatter<TWriteBuffer, TReadBuffer>();
        if (type == typeof(Guid)) return new GuidFormatter<TWriteBuffer, TReadBuffer>();
        if (type == typeof(DateTime)) return new DateTimeFormatter<TWriteBuffer, TReadBuffer>();
        if (type == typeof(bool)) return new BooleanFormatter<TWriteBuffer, TReadBuffer>();
        if (type == typeof(double)) return new DoubleFormatter<TWriteBuffer, TReadBuffer>();
        if (type == typeof(float)) return new SingleFormatter<TWriteBuffer, TReadBuffer>();
        // Char, nint, nuint and any type not listed here (decimal, TimeSpan, DateTimeOffset,
        // HashSet and the like) get no formatter from this stub; the factory returns null and the
        // resolver then throws if no other factory makes one. MessagePack for C#'s built-in
        // resolvers have formatters for char, decimal, TimeSpan and DateTimeOffset.
        if (type.IsPrimitive && type != typeof(char) && type != typeof(nint) && type != typeof(nuint))
            return Make(typeof(IntegerFormatter<,,>), [type]);
        if (type.IsEnum) return Make(typeof(EnumFormatter<,,>), [type]);
        if (type.IsSZArray) return Make(typeof(ArrayFormatter<,,>), [type.GetElementType()!]);
        if (!type.IsGenericType) return null;
        var definition = type.GetGenericTypeDefinition();
        if (definition == typeof(Nullable<>)) return Make(typeof(NullableFormatter<,,>), type.GetGenericArguments());
        if (definition == typeof(List<>)) return Make(typeof(ListFormatter<,,>), type.GetGenericArguments());
        if (definition == typeof(Dictionary<,>)) return Make(typeof(DictionaryFormatter<,,,>), type.GetGenericArguments(), [null]);
        return null;

        static object Make(Type formatter, Type[] arguments, object?[]? parameters = null) =>
            Activator.CreateInstance(formatter.MakeGenericType([typeof(TWriteBuffer), typeof(TReadBuffer), .. arguments]), parameters)!;
    }

    public override object? CreateFormatter(Type writeBufferType, Type readBufferType, Type valueType) => null;
}

/// <summary>The base of the formatters that need no other formatter.</summary>
public abstract class SimpleFormatter<TWriteBuffer, TReadBuffer, T> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, T>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    public void Initialize(MessagePackFormatterResolver resolver)
    {
    }

    public abstract void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T value);
    public abstract void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T value);
}

/// <summary>A null string is nil.</summary>
public sealed class StringFormatter<TWriteBuffer, TReadBuffer> : SimpleFormatter<TWriteBuffer, TReadBuffer, string?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, string? value) => buffer.WriteString(value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref string? value) => value = buffer.ReadString();
}

sealed class ByteArrayFormatter<TWriteBuffer, TReadBuffer> : SimpleFormatter<TWriteBuffer, TReadBuffer, byte[]?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, byte[]? value)
    {
        if (value is null) buffer.WriteNil();
        else buffer.WriteBinary(value);
    }

    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref byte[]? value)
    {
        if (buffer.TryReadNil())
        {
            value = null;
            return;
        }
        value = new byte[buffer.ReadBinHeader()];
        buffer.CopyTo(value);
        buffer.Advance(value.Length);
    }
}

sealed class GuidFormatter<TWriteBuffer, TReadBuffer> : SimpleFormatter<TWriteBuffer, TReadBuffer, Guid>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, Guid value) => buffer.WriteString(value.ToString("D"));
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref Guid value) =>
        value = Guid.TryParse(buffer.ReadString(), out var guid) ? guid : throw new MessagePackSerializationException("The data holds no Guid.");
}

/// <summary>The timestamp extension, in its 32-, 64- or 96-bit form; a DateTime reads back in UTC.</summary>
sealed class DateTimeFormatter<TWriteBuffer, TReadBuffer> : SimpleFormatter<TWriteBuffer, TReadBuffer, DateTime>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, DateTime value)
    {
        if (value.Kind == DateTimeKind.Local) value = value.ToUniversalTime();
        var ticks = value.Ticks - DateTime.UnixEpoch.Ticks;
        var seconds = Math.DivRem(ticks, TimeSpan.TicksPerSecond, out var rest);
        if (rest < 0)
        {
            seconds--;
            rest += TimeSpan.TicksPerSecond;
        }
        var nanoseconds = (uint)(rest * 100);
        if (seconds >> 34 == 0)
        {
            var packed = ((ulong)nanoseconds << 34) | (ulong)seconds;
            if (packed >> 32 == 0)
            {
                buffer.WriteExtensionHeader(-1, 4);
                BinaryPrimitives.WriteUInt32BigEndian(buffer.GetSpan(4), (uint)packed);
                buffer.Advance(4);
                return;
            }
            buffer.WriteExtensionHeader(-1, 8);
            BinaryPrimitives.WriteUInt64BigEndian(buffer.GetSpan(8), packed);
            buffer.Advance(8);
            return;
        }
        buffer.WriteExtensionHeader(-1, 12);
        var span = buffer.GetSpan(12);
        BinaryPrimitives.WriteUInt32BigEndian(span, nanoseconds);
        BinaryPrimitives.WriteInt64BigEndian(span[4..], seconds);
        buffer.Advance(12);
    }

    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref DateTime value)
    {
        var (type, length) = buffer.ReadExtensionHeader();
        if (type != -1 || length is not (4 or 8 or 12)) throw new MessagePackSerializationException("The data holds no timestamp.");
        Span<byte> data = stackalloc byte[length];
        buffer.CopyTo(data);
        buffer.Advance(length);
        long seconds;
        uint nanoseconds;
        if (length == 4) (seconds, nanoseconds) = (BinaryPrimitives.ReadUInt32BigEndian(data), 0);
        else if (length == 8)
        {
            var packed = BinaryPrimitives.ReadUInt64BigEndian(data);
            (seconds, nanoseconds) = ((long)(packed & 0x3_ffff_ffff), (uint)(packed >> 34));
        }
        else (seconds, nanoseconds) = (BinaryPrimitives.ReadInt64BigEndian(data[4..]), BinaryPrimitives.ReadUInt32BigEndian(data));
        value = DateTime.UnixEpoch.AddTicks(seconds * TimeSpan.TicksPerSecond + nanoseconds / 100);
    }
}

sealed class BooleanFormatter<TWriteBuffer, TReadBuffer> : SimpleFormatter<TWriteBuffer, TReadBuffer, bool>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, bool value) => buffer.WriteBoolean(value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref bool value) => value = buffer.ReadBoolean();
}

sealed class DoubleFormatter<TWriteBuffer, TReadBuffer> : SimpleFormatter<TWriteBuffer, TReadBuffer, double>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, double value) => buffer.WriteDouble(value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref double value) => value = buffer.ReadDouble();
}

sealed class SingleFormatter<TWriteBuffer, TReadBuffer> : SimpleFormatter<TWriteBuffer, TReadBuffer, float>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    /// <summary>
    /// This stub widens the float to double and passes it to WriteDouble, then reads it back
    /// through ReadDouble and a cast. MessagePack for C# writes a float as the 5-byte float32 form,
    /// so the bytes differ from the library's even though the value round-trips.
    /// </summary>
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, float value) => buffer.WriteDouble(value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref float value) => value = (float)buffer.ReadDouble();
}

/// <summary>Any integer type, in the shortest encoding of its value.</summary>
sealed class IntegerFormatter<TWriteBuffer, TReadBuffer, T> : SimpleFormatter<TWriteBuffer, TReadBuffer, T>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where T : unmanaged
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T value) => Integers.Write(ref buffer, value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T value) => value = Integers.Read<TReadBuffer, T>(ref buffer);
}

/// <summary>An enum of any underlying type, as its number.</summary>
sealed class EnumFormatter<TWriteBuffer, TReadBuffer, T> : SimpleFormatter<TWriteBuffer, TReadBuffer, T>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where T : unmanaged, Enum
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T value) => Integers.Write(ref buffer, value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T value) => value = Integers.Read<TReadBuffer, T>(ref buffer);
}

/// <summary>An enum over Int32, as its number.</summary>
public sealed class EnumInt32Formatter<TWriteBuffer, TReadBuffer, T> : SimpleFormatter<TWriteBuffer, TReadBuffer, T>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where T : unmanaged, Enum
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T value) => Integers.Write(ref buffer, value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T value) => value = Integers.Read<TReadBuffer, T>(ref buffer);
}

/// <summary>An enum over Byte, as its number.</summary>
public sealed class EnumByteFormatter<TWriteBuffer, TReadBuffer, T> : SimpleFormatter<TWriteBuffer, TReadBuffer, T>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where T : unmanaged, Enum
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T value) => Integers.Write(ref buffer, value);
    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T value) => value = Integers.Read<TReadBuffer, T>(ref buffer);
}

/// <summary>An array of enums, each as its number.</summary>
public sealed class EnumArrayFormatter<TWriteBuffer, TReadBuffer, TEnum, TUnderlying> : SimpleFormatter<TWriteBuffer, TReadBuffer, TEnum[]?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where TEnum : unmanaged, Enum
    where TUnderlying : unmanaged
{
    public override void Serialize(ref TWriteBuffer buffer, ref SerializeState state, TEnum[]? value)
    {
        if (value is null)
        {
            buffer.WriteNil();
            return;
        }
        buffer.WriteArrayHeader(value.Length);
        foreach (var item in value) Integers.Write(ref buffer, item);
    }

    public override void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref TEnum[]? value)
    {
        if (buffer.TryReadNil())
        {
            value = null;
            return;
        }
        value = new TEnum[buffer.ReadArrayHeader(ref state)];
        for (var i = 0; i < value.Length; i++) value[i] = Integers.Read<TReadBuffer, TEnum>(ref buffer);
    }
}

/// <summary>Integers and enums by their type code (an enum's is its underlying type's).</summary>
static class Integers
{
    public static void Write<TWriteBuffer, T>(ref TWriteBuffer buffer, T value)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where T : unmanaged
    {
        switch (Type.GetTypeCode(typeof(T)))
        {
            case TypeCode.SByte: buffer.WriteInt64(Unsafe.BitCast<T, sbyte>(value)); break;
            case TypeCode.Byte: buffer.WriteInt64(Unsafe.BitCast<T, byte>(value)); break;
            case TypeCode.Int16: buffer.WriteInt64(Unsafe.BitCast<T, short>(value)); break;
            case TypeCode.UInt16: buffer.WriteInt64(Unsafe.BitCast<T, ushort>(value)); break;
            case TypeCode.Int32: buffer.WriteInt64(Unsafe.BitCast<T, int>(value)); break;
            case TypeCode.UInt32: buffer.WriteInt64(Unsafe.BitCast<T, uint>(value)); break;
            case TypeCode.Int64: buffer.WriteInt64(Unsafe.BitCast<T, long>(value)); break;
            case TypeCode.UInt64: buffer.WriteUInt64(Unsafe.BitCast<T, ulong>(value)); break;
            default: throw new MessagePackSerializationException($"{typeof(T)} is no integer type.");
        }
    }

    public static T Read<TReadBuffer, T>(ref TReadBuffer buffer)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
        where T : unmanaged => Type.GetTypeCode(typeof(T)) switch
    {
        TypeCode.SByte => Unsafe.BitCast<sbyte, T>(checked((sbyte)buffer.ReadInt64())),
        TypeCode.Byte => Unsafe.BitCast<byte, T>(checked((byte)buffer.ReadInt64())),
        TypeCode.Int16 => Unsafe.BitCast<short, T>(checked((short)buffer.ReadInt64())),
        TypeCode.UInt16 => Unsafe.BitCast<ushort, T>(checked((ushort)buffer.ReadInt64())),
        TypeCode.Int32 => Unsafe.BitCast<int, T>(checked((int)buffer.ReadInt64())),
        TypeCode.UInt32 => Unsafe.BitCast<uint, T>(checked((uint)buffer.ReadInt64())),
        TypeCode.Int64 => Unsafe.BitCast<long, T>(buffer.ReadInt64()),
        TypeCode.UInt64 => Unsafe.BitCast<ulong, T>(buffer.ReadUInt64()),
        _ => throw new MessagePackSerializationException($"{typeof(T)} is no integer type."),
    };
}
