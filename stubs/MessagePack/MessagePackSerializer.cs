// Part of a small working replacement for the MessagePack library, written from its callers
// (stubs/, see the README): the serializer's entry points. Any fault below them comes out as a
// MessagePackSerializationException, as the library's callers expect.
using System.Buffers;
using System.Reflection;
using SerializerFoundation;

namespace MessagePack;

public static class MessagePackSerializer
{
    /// <summary>The non-generic entries, one reader per type (Torridor.Core's MessagePackFormatters.Forget clears it by this name).</summary>
    static readonly TypeTable nonGenericEntries = new();

    public static void Serialize<TWriteBuffer, T>(ref TWriteBuffer buffer, T value, MessagePackSerializerOptions options)
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    {
        var state = new SerializeState();
        try
        {
            options.Resolver.GetFormatter<TWriteBuffer, ReadOnlySpanReadBuffer, T>().Serialize(ref buffer, ref state, value);
            buffer.Flush();
        }
        catch (Exception e) when (e is not MessagePackSerializationException)
        {
            throw new MessagePackSerializationException($"Failed to serialize {typeof(T)} value.", e);
        }
    }

    /// <summary>The value's bytes.</summary>
    public static byte[] Serialize<T>(T value, MessagePackSerializerOptions options)
    {
        var buffer = new ArrayWriteBuffer();
        Serialize(ref buffer, value, options);
        return buffer.WrittenSpan.ToArray();
    }

    public static T Deserialize<TReadBuffer, T>(ref TReadBuffer buffer, MessagePackSerializerOptions options)
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
        var state = new DeserializeState();
        T value = default!;
        try
        {
            options.Resolver.GetFormatter<ArrayWriteBuffer, TReadBuffer, T>().Deserialize(ref buffer, ref state, ref value);
            return value;
        }
        catch (Exception e) when (e is not MessagePackSerializationException)
        {
            throw new MessagePackSerializationException($"Failed to deserialize {typeof(T)} value.", e);
        }
    }

    public static T Deserialize<T>(ReadOnlySpan<byte> bytes, MessagePackSerializerOptions options)
    {
        var buffer = new ReadOnlySpanReadBuffer(bytes);
        return Deserialize<ReadOnlySpanReadBuffer, T>(ref buffer, options);
    }

    /// <summary>Reads a value whose type is known only at run time.</summary>
    public static object? Deserialize(Type type, ref ReadOnlySpanReadBuffer buffer, MessagePackSerializerOptions options)
    {
        if (nonGenericEntries.Find(type) is not NonGenericDeserialize read)
        {
            read = typeof(MessagePackSerializer).GetMethod(nameof(DeserializeObject), BindingFlags.NonPublic | BindingFlags.Static)!
                .MakeGenericMethod(type).CreateDelegate<NonGenericDeserialize>();
            nonGenericEntries.Add(type, read);
        }
        return read(ref buffer, options);
    }

    delegate object? NonGenericDeserialize(ref ReadOnlySpanReadBuffer buffer, MessagePackSerializerOptions options);

    static object? DeserializeObject<T>(ref ReadOnlySpanReadBuffer buffer, MessagePackSerializerOptions options) =>
        Deserialize<ReadOnlySpanReadBuffer, T>(ref buffer, options);

    /// <summary>A write buffer over a growing array; it also pairs with a read buffer in a formatter that only reads.</summary>
    struct ArrayWriteBuffer() : IWriteBuffer
    {
        readonly ArrayBufferWriter<byte> _output = new();

        public readonly long BytesWritten => _output.WrittenCount;
        public readonly ReadOnlySpan<byte> WrittenSpan => _output.WrittenSpan;
        public readonly Span<byte> GetSpan(int sizeHint) => _output.GetSpan(sizeHint);
        public readonly void Advance(int count) => _output.Advance(count);

        public readonly void Flush()
        {
        }
    }
}

/// <summary>
/// A table keyed by type that readers use without a lock: a writer builds each new entry array under
/// <see cref="writerLock"/> and swaps it in whole.
/// </summary>
sealed class TypeTable
{
    public struct Entry
    {
        public Type? Type;
        public object? Value;
    }

    readonly object writerLock = new();
    Entry[] entries = new Entry[16];
    int count;

    public object? Find(Type type)
    {
        var table = entries;
        for (var i = Slot(table, type); table[i].Type is { } key; i = (i + 1) % table.Length)
            if (key == type) return table[i].Value;
        return null;
    }

    public void Add(Type type, object value)
    {
        lock (writerLock)
        {
            var grown = new Entry[count * 2 + 2 > entries.Length ? entries.Length * 2 : entries.Length];
            count = 1;
            foreach (var entry in entries)
            {
                if (entry.Type is not { } key || key == type) continue;
                Insert(grown, key, entry.Value);
                count++;
            }
            Insert(grown, type, value);
            entries = grown;
        }
    }

    /// <summary>Puts an entry in the first free slot from its hash on.</summary>
    static void Insert(Entry[] table, Type type, object? value)
    {
        var i = Slot(table, type);
        while (table[i].Type is not null) i = (i + 1) % table.Length;
        table[i] = new Entry { Type = type, Value = value };
    }

    static int Slot(Entry[] table, Type type) => (type.GetHashCode() & int.MaxValue) % table.Length;
}
