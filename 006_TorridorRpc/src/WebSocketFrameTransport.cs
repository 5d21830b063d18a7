using System.Buffers.Binary;
using System.Net.WebSockets;

namespace Torridor.Rpc;

/// <summary>
/// WebSocket framing: each frame goes out with its four-byte length prefix as binary
/// message segments of up to 64 KiB, and is read back as prefix, then body.
/// </summary>
sealed class WebSocketFrameTransport(WebSocket socket) : IRpcFrameTransport
{
    readonly byte[] _prefix = new byte[4];
    WebSocket _socket = socket;

    /// <summary>Takes ownership of <paramref name="frame"/> and disposes it. False = connection loss.</summary>
    public async ValueTask<bool> SendFrameAsync(RpcFrame frame, CancellationToken cancellationToken = default)
    {
        using var self = frame;
        // The frame is still disposed on this early return because of the using above.
        if (_socket.State != WebSocketState.Open) return false;
        try
        {
            var bytes = self.WithPrefix;
            // For example, a 150,000-byte frame goes out as segments of 65,536, 65,536 and 18,928
            // bytes.
            for (var offset = 0; offset < bytes.Length; offset += 64 * 1024)
            {
                // The last segment carries the end-of-message flag.
                var end = Math.Min(offset + 64 * 1024, bytes.Length);
                await _socket.SendAsync(bytes[offset..end], WebSocketMessageType.Binary,
                    endOfMessage: end == bytes.Length, cancellationToken).ConfigureAwait(false);
            }
            return true;
        }
        catch (WebSocketException) { return false; }           // closing connection
        catch (ObjectDisposedException) { return false; }      // socket disposed under us
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The socket was aborted; the caller did not cancel.
            return false;
        }
    }

    /// <summary>Null = connection death (dispatch loop ends).</summary>
    public async ValueTask<RpcFrame?> ReceiveFrameAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The prefix buffer is shared, so receives on one transport must not overlap.
            if (!await ReceiveExactlyAsync(_prefix, cancellationToken).ConfigureAwait(false)) return null;
            var bodyLength = BinaryPrimitives.ReadInt32LittleEndian(_prefix);
            // A negative or oversized declared length is treated as a dead connection, not an
            // error.
            if (bodyLength < 0 || bodyLength > Array.MaxLength - 4) return null;
            // The body buffer grows with the bytes that actually arrive, not with the declared length.
            var body = new RpcFrame(Math.Min(bodyLength, 64 * 1024));
            for (var remaining = bodyLength; remaining > 0;)
            {
                var chunk = body.GetMemory(Math.Min(remaining, 64 * 1024));
                // The memory may be longer than the hint; trimming it keeps the read from taking
                // bytes of the next frame.
                chunk = chunk[..Math.Min(remaining, chunk.Length)];
                if (!await ReceiveExactlyAsync(chunk, cancellationToken).ConfigureAwait(false))
                {
                    // On a failed read the partial body is released here, since the caller never
                    // receives it.
                    body.Dispose();
                    return null;
                }
                body.Advance(chunk.Length);
                remaining -= chunk.Length;
            }
            return body;
        }
        catch (WebSocketException) { return null; }           // closing connection
        catch (ObjectDisposedException) { return null; }      // socket disposed under us
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // An aborted socket unwinds its receive as OCE, not WebSocketException.
            return null;
        }
    }

    async ValueTask<bool> ReceiveExactlyAsync(Memory<byte> buffer, CancellationToken cancellationToken)
    {
        for (var read = 0; read < buffer.Length;)
        {
            // A socket that is no longer open, or a close message, ends the read.
            if (_socket.State != WebSocketState.Open) return false;
            // A receive may return fewer bytes than asked for, and may cross WebSocket message
            // boundaries; only the byte count matters.
            var result = await _socket.ReceiveAsync(buffer[read..], cancellationToken).ConfigureAwait(false);
            if (result.MessageType == WebSocketMessageType.Close) return false;
            read += result.Count;
        }
        return true;
    }

    public ValueTask DisposeAsync()
    {
        // Abort ends any pending sends and receives, which then unwind as the exceptions caught
        // above.
        _socket.Abort();
        _socket.Dispose();
        return ValueTask.CompletedTask;
    }
}
