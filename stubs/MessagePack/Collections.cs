// Part of a small working replacement for the MessagePack library, written from its callers
// (stubs/, see the README): the formatters of arrays, lists, dictionaries and nullable values,
// which hand each element to its own formatter. A null collection is nil.
using SerializerFoundation;

namespace MessagePack.Formatters;

public sealed class ArrayFormatter<TWriteBuffer, TReadBuffer, T> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, T[]?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    IMessagePackFormatter<TWriteBuffer, TReadBuffer, T> _element = null!;

    public void Initialize(MessagePackFormatterResolver resolver) => _element = resolver.GetFormatter<TWriteBuffer, TReadBuffer, T>();

    public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T[]? value)
    {
        if (value is null)
        {
            buffer.WriteNil();
            return;
        }
        state.Enter();
        buffer.WriteArrayHeader(value.Length);
        foreach (var item in value) _element.Serialize(ref buffer, ref state, item);
        state.Exit();
    }

    public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T[]? value)
    {
        if (buffer.TryReadNil())
        {
            value = null;
            return;
        }
        state.Enter();
        var result = new T[buffer.ReadArrayHeader(ref state)];
        for (var i = 0; i < result.Length; i++) _element.Deserialize(ref buffer, ref state, ref result[i]);
        state.Exit();
        value = result;
    }
}

public sealed class ListFormatter<TWriteBuffer, TReadBuffer, T> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, List<T>?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
{
    IMessagePackFormatter<TWriteBuffer, TReadBuffer, T> _element = null!;

    public void Initialize(MessagePackFormatterResolver resolver) => _element = resolver.GetFormatter<TWriteBuffer, TReadBuffer, T>();

    public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, List<T>? value)
    {
        if (value is null)
        {
            buffer.WriteNil();
            return;
        }
        state.Enter();
        buffer.WriteArrayHeader(value.Count);
        foreach (var item in value) _element.Serialize(ref buffer, ref state, item);
        state.Exit();
    }

    public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref List<T>? value)
    {
        if (buffer.TryReadNil())
        {
            value = null;
            return;
        }
        state.Enter();
        var count = buffer.ReadArrayHeader(ref state);
        var result = new List<T>(count);
        for (var i = 0; i < count; i++)
        {
            T item = default!;
            _element.Deserialize(ref buffer, ref state, ref item);
            result.Add(item);
        }
        state.Exit();
        value = result;
    }
}

/// <summary>A map; read back into a dictionary with <paramref name="comparer"/> (null: the default one).</summary>
public sealed class DictionaryFormatter<TWriteBuffer, TReadBuffer, TKey, TValue>(IEqualityComparer<TKey>? comparer)
    : IMessagePackFormatter<TWriteBuffer, TReadBuffer, Dictionary<TKey, TValue>?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where TKey : notnull
{
    IMessagePackFormatter<TWriteBuffer, TReadBuffer, TKey> _key = null!;
    IMessagePackFormatter<TWriteBuffer, TReadBuffer, TValue> _value = null!;

    public void Initialize(MessagePackFormatterResolver resolver)
    {
        _key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, TKey>();
        _value = resolver.GetFormatter<TWriteBuffer, TReadBuffer, TValue>();
    }

    public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, Dictionary<TKey, TValue>? value)
    {
        if (value is null)
        {
            buffer.WriteNil();
            return;
        }
        state.Enter();
        buffer.WriteMapHeader(value.Count);
        foreach (var (key, item) in value)
        {
            _key.Serialize(ref buffer, ref state, key);
            _value.Serialize(ref buffer, ref state, item);
        }
        state.Exit();
    }

    public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref Dictionary<TKey, TValue>? value)
    {
        if (buffer.TryReadNil())
        {
            value = null;
            return;
        }
        state.Enter();
        var count = buffer.ReadMapHeader(ref state);
        var result = new Dictionary<TKey, TValue>(count, comparer);
        for (var i = 0; i < count; i++)
        {
            TKey key = default!;
            TValue item = default!;
            _key.Deserialize(ref buffer, ref state, ref key);
            _value.Deserialize(ref buffer, ref state, ref item);
            // A repeated key overwrites the earlier entry in this stub, whereas
            // MessagePack-CSharp's dictionary formatter adds each pair and so throws on a repeated
            // key.
            result[key] = item;
        }
        state.Exit();
        value = result;
    }
}

/// <summary>Nil for no value, else the value as its own formatter writes it.</summary>
public sealed class NullableFormatter<TWriteBuffer, TReadBuffer, T> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, T?>
    where TWriteBuffer : struct, IWriteBuffer, allows ref struct
    where TReadBuffer : struct, IReadBuffer, allows ref struct
    where T : struct
{
    IMessagePackFormatter<TWriteBuffer, TReadBuffer, T> _value = null!;

    public void Initialize(MessagePackFormatterResolver resolver) => _value = resolver.GetFormatter<TWriteBuffer, TReadBuffer, T>();

    public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, T? value)
    {
        if (value is { } present) _value.Serialize(ref buffer, ref state, present);
        else buffer.WriteNil();
    }

    public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref T? value)
    {
        if (buffer.TryReadNil())
        {
            value = null;
            return;
        }
        var present = value.GetValueOrDefault();
        _value.Deserialize(ref buffer, ref state, ref present);
        value = present;
    }
}
