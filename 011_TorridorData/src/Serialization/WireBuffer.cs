using System.Buffers;

using MessagePack;
using SerializerFoundation;

using Torridor.Data.PluginInterfaces;

namespace Torridor.Data.Serialization;

// The negotiated MessagePack buffers. These stand in for MessagePack's own
// MessagePackWriter and MessagePackReader, and exist for one reason: the
// MessagePack resolver is a per-process singleton, so its generated formatters
// see every type and cannot link one to the wire it serialized for. A buffer
// can - and carries the wire, for the entity formatter.

// An ArrayBufferWriter-backed MessagePack writer that counts what it writes.
internal struct WireWriteBuffer(ArrayBufferWriter<byte> output, RpcWire wire)
    : IWriteBuffer, IDisposable
{
    private readonly ArrayBufferWriter<byte> _output = output;
    /// <summary>
    /// This counts only advanced bytes; a span that is fetched but never advanced adds nothing.
    /// </summary>
    private long _written = 0;
    internal readonly RpcWire Wire = wire;

    public readonly long BytesWritten => _written;

    public readonly Span<byte> GetSpan(int sizeHint) =>
        _output.GetSpan(sizeHint);

    public void Advance(int count)
    {
        _output.Advance(count);
        _written += count;
    }

    /// <summary>
    /// There is nothing to flush, because bytes are in the ArrayBufferWriter as soon as they are
    /// advanced.
    /// </summary>
    public void Flush() { }

    public readonly void Dispose() { }
}

// A MessagePack reader over a ReadOnlySpan<byte>, for the same reason.
internal ref struct WireReadBuffer(ReadOnlySpan<byte> source, RpcWire wire)
    : IReadBuffer, IDisposable
{
    /// <summary>
    /// Holding a span field is why this is a ref struct; the span narrows as Advance consumes
    /// bytes.
    /// </summary>
    private ReadOnlySpan<byte> _rest = source;
    private long _consumed = 0;
    internal readonly RpcWire Wire = wire;

    public readonly long BytesConsumed => _consumed;
    public readonly long BytesRemaining => _rest.Length;

    public readonly ReadOnlySpan<byte> GetUnreadSpan() => _rest;

    public readonly bool TryGetSpan(int sizeHint, out ReadOnlySpan<byte> span)
    {
        // Returns all the unread bytes, which may be more than sizeHint, and returns false only
        // when fewer than sizeHint remain.
        if (sizeHint <= _rest.Length)
        {
            span = _rest;
            return true;
        }
        span = default;
        return false;
    }

    public void Advance(int count)
    {
        // The unsigned compare also rejects a negative count in the same test; for example, -1
        // becomes 4294967295.
        if ((uint)count > (uint)_rest.Length)
        {
            throw new MessagePackSerializationException(
                "The message ends before the value does.");
        }
        _rest = _rest.Slice(count);
        _consumed += count;
    }

    /// <summary>
    /// Copies from the start of the unread bytes without consuming them, so the caller must Advance
    /// afterwards.
    /// </summary>
    public readonly void CopyTo(scoped Span<byte> destination) =>
        _rest[..destination.Length].CopyTo(destination);

    public readonly void Dispose() { }
}
