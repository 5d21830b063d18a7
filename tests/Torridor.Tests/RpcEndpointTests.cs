/*
 * Tests two RPC endpoints that talk over a pair of unbounded in-memory channels, with no socket
 * between them. The server endpoint decodes calls through TestDispatcher, and the client endpoint
 * uses NullRpcDispatcher. Frame builds requests in the same layout the dispatcher reads: a header,
 * then the MessagePack-encoded integer arguments. IntResult reads the replies. The connection test
 * swaps the process-wide error writer to check that disposing a connection writes nothing to it.
 */
using System.Threading.Channels;
using MessagePack;
using Torridor.Rpc;

namespace Torridor.Tests;

/// <summary>Two endpoints joined by a transport: one serves the test procedures, the other calls them.</summary>
public sealed class RpcEndpointTests
{
    /// <summary>
    /// Shared by Frame, TestDispatcher and IntResult, so arguments and results are written and read
    /// with the same resolver.
    /// </summary>
    private static readonly MessagePackSerializerOptions Options =
        new(new MessagePackFormatterResolver(MessagePackFormatterFactory.DotNetOptimizedAot));

    /// <summary>A procedure's error, or an unknown procedure, reaches the caller as an error.</summary>
    [Fact]
    public async Task ErrorAnswerReachesTheCallerAsAnError()
    {
        var (client, _, _, _) = Connect();
        // Test.Fail's call delegate throws, and the assertion expects the caller to see the same
        // exception type and the message "refused".
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            client.SendRequest("Test.Fail", Frame(RpcFrameKind.Request, "Test.Fail"), IntResult.Instance));
        Assert.Equal("refused", error.Message);
        // For an unknown name the dispatcher returns null rather than a call, and the caller still
        // gets an InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            client.SendRequest("Test.Missing", Frame(RpcFrameKind.Request, "Test.Missing"), IntResult.Instance));
    }

    /// <summary>A dropped transport fails the requests still waiting and those sent after it.</summary>
    [Fact]
    public async Task DroppedTransportFailsPendingRequests()
    {
        var (client, _, _, transport) = Connect();
        // Waits for the client's loop to be connected, so the hanging request goes over a live
        // connection.
        await client.Connected;
        // Test.Hang returns a task that never completes, so this request can only end when the
        // transport drops.
        Task<int> pending = client.SendRequest("Test.Hang", Frame(RpcFrameKind.Request, "Test.Hang"), IntResult.Instance);
        await transport.DisposeAsync();
        await Assert.ThrowsAsync<RpcConnectionLostException>(() => pending);
        await Assert.ThrowsAsync<RpcConnectionLostException>(() =>
            client.SendRequest("Test.Add", Frame(RpcFrameKind.Request, "Test.Add", 1, 1), IntResult.Instance));
    }

    private static (RpcEndpoint Client, RpcEndpoint Server, TestDispatcher Dispatcher, IRpcFrameTransport ClientSide) Connect()
    {
        // The client writes toServer and reads toClient, and the server's transport below swaps
        // the pair.
        var toServer = Channel.CreateUnbounded<RpcFrame>();
        var toClient = Channel.CreateUnbounded<RpcFrame>();
        var clientSide = new MemoryTransport(toClient, toServer);
        var dispatcher = new TestDispatcher();
        var client = new RpcEndpoint(NullRpcDispatcher.Instance, null, 7);
        var server = new RpcEndpoint(dispatcher, null, 7);
        // The loop tasks are discarded and run in the background until their transport's channels
        // complete.
        _ = client.RunAsync(clientSide, CancellationToken.None);
        _ = server.RunAsync(new MemoryTransport(toServer, toClient), CancellationToken.None);
        return (client, server, dispatcher, clientSide);
    }

    /// <summary>A call as the generated proxies write it: the header, then each argument.</summary>
    private static RpcFrame Frame(RpcFrameKind kind, string method, params int[] arguments)
    {
        var frame = new RpcFrame();
        // Arguments follow the header in order, and TestDispatcher.Decode reads them back in that
        // same order.
        var writer = RpcCodec.WriteRequestHeader(frame, kind, method);
        foreach (int argument in arguments) MessagePackSerializer.Serialize(ref writer, argument, Options);
        return frame;
    }

    private sealed class IntResult : IRpcResultReader<int>
    {
        public static readonly IntResult Instance = new();
        public int Read(ReadOnlySpan<byte> result) => MessagePackSerializer.Deserialize<int>(result, Options);
    }

    private sealed class TestDispatcher : IRpcDispatcher
    {
        public RpcCall? Decode(string methodName, ref SerializerFoundation.ReadOnlySpanReadBuffer reader)
        {
            switch (methodName)
            {
                case "Test.Add":
                    // For Frame(Request, "Test.Add", 1, 1), a = 1 and b = 1, so the caller
                    // receives 2.
                    int a = MessagePackSerializer.Deserialize<SerializerFoundation.ReadOnlySpanReadBuffer, int>(ref reader, Options);
                    int b = MessagePackSerializer.Deserialize<SerializerFoundation.ReadOnlySpanReadBuffer, int>(ref reader, Options);
                    return new RpcCall(() => Task.FromResult(Result(a + b)), false);
                case "Test.Fail":
                    return new RpcCall(() => throw new InvalidOperationException("refused"), false);
                case "Test.Hang":
                    // The TaskCompletionSource is never set, so the returned task stays pending.
                    return new RpcCall(() => new TaskCompletionSource<RpcDispatchResult>().Task, false);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Encoding is deferred: the closure keeps the value and encodes it with the metadata the
        /// endpoint passes in later.
        /// </summary>
        private static RpcDispatchResult Result(int value) =>
            new() { EncodeResponse = metaData => RpcCodec.EncodeResponse(in metaData, value, Options) };
    }

    /// <summary>One direction's frames go through each channel; disposing either end ends both.</summary>
    internal sealed class MemoryTransport(Channel<RpcFrame> incoming, Channel<RpcFrame> outgoing) : IRpcFrameTransport
    {
        public ValueTask<bool> SendFrameAsync(RpcFrame frame, CancellationToken cancellationToken = default)
        {
            // On an unbounded channel TryWrite fails only after the writer is completed. The
            // unsent frame is then disposed here and false is returned.
            if (outgoing.Writer.TryWrite(frame)) return ValueTask.FromResult(true);
            frame.Dispose();
            return ValueTask.FromResult(false);
        }

        /// <summary>
        /// WaitToReadAsync returns false once the channel is completed and drained, and that false
        /// is turned into a null frame.
        /// </summary>
        public async ValueTask<RpcFrame?> ReceiveFrameAsync(CancellationToken cancellationToken = default) =>
            await incoming.Reader.WaitToReadAsync(cancellationToken) && incoming.Reader.TryRead(out RpcFrame? frame) ? frame : null;

        public ValueTask DisposeAsync()
        {
            // TryComplete, unlike Complete, does not throw when the writer is already completed,
            // so disposing either end twice is harmless.
            incoming.Writer.TryComplete();
            outgoing.Writer.TryComplete();
            return ValueTask.CompletedTask;
        }
    }
}

/// <summary>A connection over a transport, as the client and server hold theirs.</summary>
[Collection(nameof(ProcessLog))]
public sealed class RpcConnectionTests
{
    /// <summary>Disposing a connection ends its loop without logging an error.</summary>
    [Fact]
    public async Task DisposingAConnectionLogsNoError()
    {
        // Console.Error is process-wide, and the ProcessLog collection stops other tests in that
        // collection from running while it is redirected.
        TextWriter error = Console.Error;
        StringWriter writer = new();
        Console.SetError(writer);
        try
        {
            var connection = new RpcConnection(new RpcEndpointTests.MemoryTransport(
                Channel.CreateUnbounded<RpcFrame>(), Channel.CreateUnbounded<RpcFrame>()), NullRpcDispatcher.Instance);
            await connection.DisposeAsync();
        }
        finally
        {
            // Restored in finally so a throwing dispose does not leave later output going to this
            // writer.
            Console.SetError(error);
        }
        // Passes only if nothing at all was written to the error stream during disposal.
        Assert.Equal("", writer.ToString());
    }
}
