/*
 * Serializes arrays of unmanaged elements as one MessagePack binary block holding their raw bytes,
 * and reads such a block back into a new array. The factory offers this formatter only for Guid[]
 * and AccessLevel[] and returns null for every other type, so the resolver falls through to the
 * factories after it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using MessagePack;
using SerializerFoundation;

using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.Serialization;

// Raw-block formatter for our id arrays: the elements are written as one
// msgpack bin block rather than one by one.
internal sealed class BlockFormatter<TWriteBuffer, TReadBuffer, T>
    : IMessagePackFormatter<TWriteBuffer, TReadBuffer, T[]?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where T : unmanaged
{
    public void Initialize(MessagePackFormatterResolver resolver)
    {
    }

    public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T[]? value)
    {
        if (value == null)
        {
            buffer.WriteNil();
            return;
        }

        // The bytes follow the element's in-memory layout, so both ends must share it; three
        // Guids, for example, make a 48-byte block, and an empty array makes a zero-length block.
        buffer.WriteBinary(MemoryMarshal.AsBytes<T>(value));
    }

    public void Deserialize(
        ref TReadBuffer buffer, ref DeserializeState state, ref T[]? value)
    {
        if (buffer.TryReadNil())
        {
            value = null;
            return;
        }

        int length = buffer.ReadBinHeader();
        // A block whose size is not a whole number of elements, such as 20 bytes for 16-byte
        // Guids, is rejected rather than truncated.
        if (length % Unsafe.SizeOf<T>() != 0)
        {
            throw new MessagePackSerializationException(
                $"A {typeof(T).Name}[] of {length} bytes is not a whole number " +
                "of elements.");
        }

        // The array is left unzeroed because the copy below overwrites every one of its bytes.
        T[] result = GC.AllocateUninitializedArray<T>(
            length / Unsafe.SizeOf<T>());
        buffer.CopyTo(MemoryMarshal.AsBytes(result.AsSpan()));
        // The position moves only after the copy, since CopyTo reads from the unread start without
        // advancing, as WireReadBuffer shows.
        buffer.Advance(length);
        value = result;
    }
}

// Hands out the block formatters for Guid[] and AccessLevel[]; every other
// type is left to the factories after it.
internal sealed class BlockFormatterFactory
    : MessagePackFormatterFactory
{
    public static readonly BlockFormatterFactory Instance = new();

    public override object? CreateFormatter<TWriteBuffer, TReadBuffer>(Type type)
    {
        if (type == typeof(Guid[]))
        {
            return new BlockFormatter<TWriteBuffer, TReadBuffer, Guid>();
        }
        if (type == typeof(AccessLevel[]))
        {
            return new BlockFormatter<TWriteBuffer, TReadBuffer, AccessLevel>();
        }
        return null;
    }

    /// <summary>
    /// The non-generic overload creates nothing, so these arrays are served only through the
    /// generic path.
    /// </summary>
    public override object? CreateFormatter(
        Type writeBufferType, Type readBufferType, Type valueType) => null;
}
