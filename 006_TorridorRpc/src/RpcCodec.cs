/*
 * Builds and parses RPC frames. Request and response frames start with a one-byte kind and a
 * 16-byte Guid request id, 17 bytes in total. MessagePack data follows, written through
 * RpcFrameWriteBuffer straight into the frame. A response carries an error string or nil, then an
 * attachment binary or nil, then the result payload. A request is written with an empty id that
 * SetRequestId patches later.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using MessagePack;
using SerializerFoundation;

namespace Torridor.Rpc;

static class RpcCodec
{
    public static RpcFrame EncodeInitVersion(int version)
    {
        var frame = new RpcFrame(256);
        var span = frame.GetSpan(sizeof(int) + 1);
        span[0] = (byte)RpcFrameKind.InitVersion;
        // For version 3 the frame holds the kind byte followed by 03 00 00 00.
        BinaryPrimitives.WriteInt32LittleEndian(span[1..], version);
        frame.Advance(sizeof(int) + 1);
        return frame;
    }

    /// <summary>
    ///     Writes the kind byte, a placeholder request id, and the method name. Patch the request id with <see cref="SetRequestId"/>
    ///     once the response future is registered.
    /// </summary>
    public static RpcFrameWriteBuffer WriteRequestHeader(RpcFrame frame, RpcFrameKind kind, string methodName)
    {
        // Guid.Empty fills bytes 1 to 16 until SetRequestId overwrites them.
        WriteKindAndId(frame, kind, Guid.Empty);
        var writer = new RpcFrameWriteBuffer(frame);
        writer.WriteString(methodName);
        return writer;
    }

    /// <summary>
    /// This writes over the same bytes 1 to 16 that WriteKindAndId filled, using the same
    /// MemoryMarshal layout, and leaves the kind byte at offset 0 untouched.
    /// </summary>
    public static void SetRequestId(RpcFrame frame, Guid requestId) =>
        MemoryMarshal.Write(frame.Body.Span[1..], ref requestId);

    public static RpcFrame EncodeResponse<T>(in ResponseMetaData metaData, T result, MessagePackSerializerOptions options)
    {
        var frame = new RpcFrame(256);
        try
        {
            var writer = WriteResponseHeader(frame, in metaData);
            MessagePackSerializer.Serialize(ref writer, result, options);
            return frame;
        }
        catch
        {
            frame.Dispose();
            throw;
        }
    }

    public static RpcFrame EncodeEmptyResponse(in ResponseMetaData metaData)
    {
        var frame = new RpcFrame(256);
        var writer = WriteResponseHeader(frame, in metaData);
        // The payload is a zero-length array, the same bytes the generated EmptyResponse formatter
        // writes, so a receiver can deserialize it as EmptyResponse.
        writer.WriteArrayHeader(0);
        return frame;
    }

    static void WriteKindAndId(RpcFrame frame, RpcFrameKind kind, Guid requestId)
    {
        // The 17 bytes are the 1 kind byte plus the 16 Guid bytes.
        var span = frame.GetSpan(17);
        span[0] = (byte)kind;
        MemoryMarshal.Write(span[1..], ref requestId);
        frame.Advance(17);
    }

    static RpcFrameWriteBuffer WriteResponseHeader(RpcFrame frame, in ResponseMetaData metaData)
    {
        WriteKindAndId(frame, RpcFrameKind.Response, metaData.RequestId);
        var writer = new RpcFrameWriteBuffer(frame);
        // The error is written first and the attachment second. ReadResponseHeader reads them in
        // that order, so the two must stay matched.
        if (metaData.Error is { } error)
            writer.WriteString(error);
        else
            writer.WriteNil();
        if (metaData.Attachment is { } attachment)
            writer.WriteBinary(attachment);
        else
            writer.WriteNil();
        return writer;
    }

    /// <summary>
    ///     Reads a response frame body (kind + id already known by the caller).
    /// </summary>
    public static ResponseMetaData ReadResponseHeader(Guid requestId, ref ReadOnlySpanReadBuffer reader)
    {
        string? error = reader.TryReadNil() ? null : reader.ReadString();
        byte[]? attachment = null;

        // A non-nil attachment is copied into a new array of the bin length, and the reader is
        // then moved past those bytes.
        if (!reader.TryReadNil())
        {
            var length = reader.ReadBinHeader();
            attachment = GC.AllocateUninitializedArray<byte>(length);
            reader.CopyTo(attachment);
            reader.Advance(length);
        }

        return new ResponseMetaData { RequestId = requestId, Error = error, Attachment = attachment };
    }
}

/// <summary>
///     An <see cref="IWriteBuffer"/> that appends directly into an <see cref="RpcFrame"/> - lets the generated RPC payload
///     serializers write straight onto the wire buffer with no intermediate copy.
/// </summary>
struct RpcFrameWriteBuffer(RpcFrame frame) : IWriteBuffer
{
    /// <summary>
    /// This counts only the bytes written through this wrapper, not the header already in the
    /// frame. Because it is a struct field, each copy of the buffer keeps its own count.
    /// </summary>
    long _written;

    public long BytesWritten => _written;

    public Span<byte> GetSpan(int sizeHint) => frame.GetSpan(sizeHint);

    public void Advance(int count)
    {
        frame.Advance(count);
        _written += count;
    }

    /// <summary>
    /// Flush and Dispose do nothing, since the bytes are already in the frame and the frame is not
    /// disposed here.
    /// </summary>
    public void Flush()
    {
    }

    public void Dispose()
    {
    }
}
