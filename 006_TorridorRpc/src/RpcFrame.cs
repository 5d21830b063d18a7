using System.Buffers;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;

namespace Torridor.Rpc;

/// <summary>
/// A frame: a four-byte little-endian length prefix followed by the body. The body is
/// written through <see cref="IBufferWriter{T}"/>, and the prefix is filled in when
/// <see cref="WithPrefix"/> is taken.
/// </summary>
sealed class RpcFrame : IBufferWriter<byte>, IDisposable
{
    /// <summary>
    /// The first four bytes always hold the length prefix, so _length starts at 4 and counts prefix
    /// plus body.
    /// </summary>
    byte[] _buffer;
    int _length = 4;

    /// <summary>Buffers above 1 MiB are allocated unpooled rather than rented.</summary>
    public RpcFrame(int bodyCapacity = 256) => _buffer = Allocate(4 + bodyCapacity);

    /// <summary>A frame to receive <paramref name="bodyLength"/> bytes into.</summary>
    public static RpcFrame Receiving(int bodyLength) =>
        new RpcFrame(bodyLength) { _length = 4 + bodyLength };

    /// <summary>A copy of the body in a buffer of its own.</summary>
    public RpcFrame Copy()
    {
        // Receiving(BodyLength) would also work; this path writes through GetSpan and Advance, so
        // the copy's length is set by Advance.
        var copy = new RpcFrame(BodyLength);
        Body.Span.CopyTo(copy.GetSpan(BodyLength));
        copy.Advance(BodyLength);
        return copy;
    }

    /// <summary>
    /// Never negative while the frame is live: _length starts at 4 and Advance adds to it.
    /// </summary>
    public int BodyLength => _length - 4;
    public Memory<byte> Body => _buffer.AsMemory(4, BodyLength);

    /// <summary>The frame as it goes on the wire: prefix, then body.
    /// <see cref="BodyLength"/> must be final.</summary>
    public ReadOnlyMemory<byte> WithPrefix
    {
        get
        {
            // The prefix is rewritten on every read, so taking WithPrefix again after more writes
            // still gives a correct length.
            BinaryPrimitives.WriteInt32LittleEndian(_buffer, BodyLength);
            return _buffer.AsMemory(0, _length);
        }
    }

    public void Advance(int count) => _length += count;

    public Memory<byte> GetMemory(int sizeHint = 0)
    {
        Reserve(sizeHint);
        return _buffer.AsMemory(_length);
    }

    public Span<byte> GetSpan(int sizeHint = 0)
    {
        Reserve(sizeHint);
        return _buffer.AsSpan(_length);
    }

    void Reserve(int sizeHint)
    {
        // A hint of zero still reserves one byte, because GetSpan must return a non-empty span.
        var need = _length + Math.Max(sizeHint, 1);
        if (need <= _buffer.Length) return;
        // Amortised growth; the prefix and the body written so far are carried over.
        var grown = Allocate((int)Math.Max(need, Math.Min(Math.Max((long)need + 4096, _buffer.Length * 2L), Array.MaxLength)));
        // For example, with a 260-byte buffer and need 300, the new size is max(300, min(max(4396,
        // 520), Array.MaxLength)) = 4396.
        _buffer.AsSpan(0, _length).CopyTo(grown);
        // The old array goes back to the pool only after its bytes are copied out.
        Release(_buffer);
        _buffer = grown;
    }

    // Past 1 MiB the shared ArrayPool would not keep the array anyway; allocate it unpooled.
    static byte[] Allocate(int length) =>
        length > 1048576
            ? GC.AllocateUninitializedArray<byte>(length)
            : ArrayPool<byte>.Shared.Rent(length);

    /// <summary>
    /// This mirrors the 1 MiB threshold in Allocate, so only arrays that were rented are ever
    /// returned to the pool.
    /// </summary>
    static void Release(byte[] buffer)
    {
        if (buffer.Length <= 1048576)
            ArrayPool<byte>.Shared.Return(buffer);
    }

    public void Dispose()
    {
        // An empty buffer marks the frame as disposed, so a second Dispose returns nothing to the
        // pool twice.
        if (_buffer.Length == 0) return; // already disposed
        Release(_buffer);
        _buffer = Array.Empty<byte>();
    }
}
