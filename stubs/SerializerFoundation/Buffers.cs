// A small working replacement for SerializerFoundation, written from its callers (the generated
// MessagePack formatters, RpcCodec, WireBuffer): the buffer interfaces, a reader over a span and the
// nesting state. It is no copy of the library; only what the code calls is here.
using System.Runtime.CompilerServices;

namespace SerializerFoundation;

/// <summary>Where a serializer writes: a span is asked for, filled, then advanced past.</summary>
public interface IWriteBuffer
{
    long BytesWritten { get; }
    Span<byte> GetSpan(int sizeHint);
    void Advance(int count);
    void Flush();
}

/// <summary>What a deserializer reads from; the unread bytes are looked at, then advanced past.</summary>
public interface IReadBuffer
{
    long BytesConsumed { get; }
    long BytesRemaining { get; }
    ReadOnlySpan<byte> GetUnreadSpan();
    /// <summary>The unread bytes, when at least <paramref name="sizeHint"/> of them remain.</summary>
    bool TryGetSpan(int sizeHint, out ReadOnlySpan<byte> span);
    void Advance(int count);
    /// <summary>Copies from the unread bytes without consuming them.</summary>
    void CopyTo(scoped Span<byte> destination);
}

/// <summary>A read buffer over bytes already in memory.</summary>
public ref struct ReadOnlySpanReadBuffer(ReadOnlySpan<byte> source) : IReadBuffer
{
    ReadOnlySpan<byte> _rest = source;
    long _consumed;

    public readonly long BytesConsumed => _consumed;
    public readonly long BytesRemaining => _rest.Length;
    public readonly ReadOnlySpan<byte> GetUnreadSpan() => _rest;

    public readonly bool TryGetSpan(int sizeHint, out ReadOnlySpan<byte> span)
    {
        span = sizeHint <= _rest.Length ? _rest : default;
        return sizeHint <= _rest.Length;
    }

    public void Advance(int count)
    {
        if ((uint)count > (uint)_rest.Length) throw ReadBufferExtensions.EndOfData();
        _rest = _rest[count..];
        _consumed += count;
    }

    public readonly void CopyTo(scoped Span<byte> destination)
    {
        if (destination.Length > _rest.Length) throw ReadBufferExtensions.EndOfData();
        _rest[..destination.Length].CopyTo(destination);
    }
}

/// <summary>How deep a write is nested; formatters bracket each nested value with Enter and Exit.</summary>
public struct SerializeState
{
    int _depth;

    public void Enter()
    {
        if (++_depth > DeserializeState.MaxDepth)
            throw new InvalidDataException($"The value is nested deeper than {DeserializeState.MaxDepth} levels.");
    }

    public void Exit() => _depth--;
}

/// <summary>How deep a read is nested; formatters bracket each nested value with Enter and Exit.</summary>
public struct DeserializeState
{
    internal const int MaxDepth = 500;
    int _depth;

    public void Enter()
    {
        if (++_depth > MaxDepth)
            throw new InvalidDataException($"The data is nested deeper than {MaxDepth} levels.");
    }

    public void Exit() => _depth--;
}
