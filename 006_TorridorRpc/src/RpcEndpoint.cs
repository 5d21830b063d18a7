using System.Diagnostics;
using System.Runtime.InteropServices;
using SerializerFoundation;
using Torridor.Diagnostics;

namespace Torridor.Rpc;

/// <summary>
/// One side of a connection: <see cref="RunAsync"/> receives the peer's frames and dispatches its
/// requests and notifications through the <see cref="IRpcDispatcher"/>, and the <see cref="IRpcSender"/>
/// side sends this side's, each request waiting in the pending table for the response with its id.
/// Both sides first send an Init frame with their protocol version; <see cref="Connected"/> completes
/// when the peer's arrives. When the transport ends, every pending request fails with
/// <see cref="RpcConnectionLostException"/>.
/// </summary>
sealed class RpcEndpoint : IRpcSender
{
    /// <summary>Shared by every endpoint, since a request is sent again on a new connection.</summary>
    static readonly RpcResultCache Results = new();

    readonly IRpcDispatcher _dispatcher;
    readonly IRpcPipeline? _pipeline;
    readonly int _version;
    readonly Dictionary<Guid, PendingRequest> _pending = new();
    /// <summary>A transport takes one frame at a time.</summary>
    readonly SemaphoreSlim _sending = new(1, 1);
    readonly TaskCompletionSource _connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
    IRpcFrameTransport? _transport;
    bool _ended;

    public RpcEndpoint(IRpcDispatcher dispatcher) : this(dispatcher, null, 0)
    {
    }

    /// <param name="pipeline">Brackets each request this side serves, and takes the attachment of each response it receives.</param>
    /// <param name="version">The protocol version sent in the Init frame.</param>
    public RpcEndpoint(IRpcDispatcher dispatcher, IRpcPipeline? pipeline, int version)
    {
        _dispatcher = dispatcher;
        _pipeline = pipeline;
        _version = version;
        // Nothing may wait on a connection that never came.
        _connected.Task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
    }

    public IRpcObserver? Observer { get; init; }

    /// <summary>Completes when the peer's Init frame arrives; fails if the transport ends first.</summary>
    public Task Connected => _connected.Task;

    public bool IsConnected => _connected.Task.IsCompletedSuccessfully && !_ended;

    /// <summary>Runs the connection until the transport ends (or <paramref name="cancellationToken"/> is cancelled).</summary>
    public async Task RunAsync(IRpcFrameTransport transport, CancellationToken cancellationToken)
    {
        _transport = transport;
        try
        {
            if (!await SendAsync(RpcCodec.EncodeInitVersion(_version), cancellationToken)) return;
            // Frames are taken on the context the loop was started on: a client's connection applies
            // what arrives there, and stops taking frames once that context has ended.
            while (await transport.ReceiveFrameAsync(cancellationToken) is { } frame)
            {
                using (frame)
                    Receive(frame);
            }
        }
        finally
        {
            PendingRequest[] pending;
            lock (_pending)
            {
                _ended = true;
                pending = _pending.Values.ToArray();
                _pending.Clear();
            }
            var lost = new RpcConnectionLostException("The connection ended.");
            _connected.TrySetException(lost);
            foreach (var request in pending) request.Fail(lost);
            Trace(new RpcTraceEvent { Kind = RpcTraceKind.Disconnected });
        }
    }

    public Task<T> SendRequest<T>(string methodName, RpcFrame frame, IRpcResultReader<T> reader) =>
        SendRequest(methodName, frame, Guid.NewGuid(), reader);

    /// <summary>Sends a request under <paramref name="requestId"/>: the same id again marks a request sent again.</summary>
    public Task<T> SendRequest<T>(string methodName, RpcFrame frame, Guid requestId, IRpcResultReader<T> reader)
    {
        var request = new PendingRequest<T>(methodName, reader);
        RpcCodec.SetRequestId(frame, requestId);
        lock (_pending)
        {
            if (_ended)
            {
                frame.Dispose();
                request.Fail(new RpcConnectionLostException("The connection has ended."));
                return request.Task;
            }
            _pending[requestId] = request;
        }
        Trace(RpcTraceKind.RequestSent, requestId, methodName, frame);
        _ = SendOrFailAsync(requestId, frame);
        return request.Task;
    }

    public void SendNotification(string methodName, RpcFrame frame)
    {
        Trace(RpcTraceKind.NotificationSent, Guid.Empty, methodName, frame);
        _ = SendAsync(frame, CancellationToken.None);
    }

    async Task SendOrFailAsync(Guid requestId, RpcFrame frame)
    {
        if (await SendAsync(frame, CancellationToken.None)) return;
        if (Take(requestId) is { } request)
            request.Fail(new RpcConnectionLostException("The connection was lost before the request went out."));
    }

    /// <summary>Sends one frame once the connection is up (the Init frame goes first); false when the connection is lost.</summary>
    async Task<bool> SendAsync(RpcFrame frame, CancellationToken cancellationToken)
    {
        try
        {
            if (frame.Body.Span[0] != (byte)RpcFrameKind.InitVersion) await _connected.Task.ConfigureAwait(false);
            await _sending.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            frame.Dispose();
            return false;
        }
        try
        {
            return await _transport!.SendFrameAsync(frame, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _sending.Release();
        }
    }

    void Receive(RpcFrame frame)
    {
        var body = frame.Body.Span;
        var kind = (RpcFrameKind)body[0];
        if (kind == RpcFrameKind.InitVersion)
        {
            if (_connected.TrySetResult()) Trace(new RpcTraceEvent { Kind = RpcTraceKind.Connected });
            return;
        }
        var requestId = MemoryMarshal.Read<Guid>(body[1..17]);
        var reader = new ReadOnlySpanReadBuffer(body[17..]);
        if (kind == RpcFrameKind.Response)
            Answer(requestId, ref reader, frame);
        else
            Dispatch(kind, requestId, ref reader, frame);
    }

    void Answer(Guid requestId, ref ReadOnlySpanReadBuffer reader, RpcFrame frame)
    {
        if (Take(requestId) is not { } request) return;
        try
        {
            var metaData = RpcCodec.ReadResponseHeader(requestId, ref reader);
            if (metaData.Attachment is { } attachment) _pipeline?.OnResponse(attachment);
            if (metaData.Error is { } error) throw new InvalidOperationException(error);
            request.Complete(reader.GetUnreadSpan());
            Trace(RpcTraceKind.ResponseReceived, requestId, request.MethodName, frame);
        }
        catch (Exception e)
        {
            request.Fail(e);
            Trace(new RpcTraceEvent { Kind = RpcTraceKind.ResponseFault, Timestamp = Stopwatch.GetTimestamp(),
                RequestId = requestId, MethodName = request.MethodName, FrameBytes = frame.BodyLength, Error = e });
        }
    }

    /// <summary>
    /// Decodes the call while the frame is live, then runs it: its synchronous part here, so calls
    /// start in the order they arrived, the rest while further frames are received.
    /// </summary>
    void Dispatch(RpcFrameKind kind, Guid requestId, ref ReadOnlySpanReadBuffer reader, RpcFrame frame)
    {
        var answers = kind != RpcFrameKind.Notification;
        string? methodName = null;
        try
        {
            methodName = reader.ReadString();
            Trace(answers ? RpcTraceKind.RequestReceived : RpcTraceKind.NotificationReceived, requestId, methodName, frame);
            var call = _dispatcher.Decode(methodName!, ref reader)
                ?? throw new InvalidOperationException($"No procedure {methodName} is served here.");
            _pipeline?.BeforeRequest();
            var run = answers && call.StoresResult ? Results.Run(requestId, call.Invoke) : call.Invoke();
            _ = CompleteAsync(run, call, answers, requestId, methodName!);
        }
        catch (Exception e)
        {
            Fault(answers, requestId, methodName, e);
        }
    }

    async Task CompleteAsync(Task<RpcDispatchResult> run, RpcCall call, bool answers, Guid requestId, string methodName)
    {
        try
        {
            var result = await run.ConfigureAwait(false);
            var attachment = _pipeline?.AfterRequest();
            if (!answers) return;
            var response = result.EncodeResponse(new ResponseMetaData { RequestId = requestId, Attachment = attachment });
            Trace(RpcTraceKind.ResponseSent, requestId, methodName, response);
            await SendAsync(response, CancellationToken.None).ConfigureAwait(false);
            call.Answer?.Invoke(result);
        }
        catch (Exception e)
        {
            Fault(answers, requestId, methodName, e);
        }
    }

    /// <summary>A call that could not be decoded or that threw: the caller gets the error as its answer.</summary>
    void Fault(bool answers, Guid requestId, string? methodName, Exception error)
    {
        Trace(new RpcTraceEvent { Kind = RpcTraceKind.DispatchFailed, Timestamp = Stopwatch.GetTimestamp(),
            RequestId = requestId, MethodName = methodName, Error = error });
        if (!answers)
        {
            Logging.LogException(error);
            return;
        }
        _ = SendAsync(RpcCodec.EncodeEmptyResponse(new ResponseMetaData { RequestId = requestId, Error = error.Message }),
            CancellationToken.None);
    }

    PendingRequest? Take(Guid requestId)
    {
        lock (_pending)
            return _pending.Remove(requestId, out var request) ? request : null;
    }

    void Trace(RpcTraceKind kind, Guid requestId, string? methodName, RpcFrame frame) =>
        Trace(new RpcTraceEvent { Kind = kind, Timestamp = Stopwatch.GetTimestamp(), RequestId = requestId,
            MethodName = methodName, FrameBytes = frame.BodyLength, Frame = frame.Body });

    void Trace(in RpcTraceEvent e) => Observer?.OnEvent(e);

    /// <summary>A request waiting for its response.</summary>
    abstract class PendingRequest(string methodName)
    {
        public string MethodName { get; } = methodName;
        public abstract void Complete(ReadOnlySpan<byte> result);
        public abstract void Fail(Exception error);
    }

    sealed class PendingRequest<T>(string methodName, IRpcResultReader<T> reader) : PendingRequest(methodName)
    {
        readonly TaskCompletionSource<T> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<T> Task => _result.Task;

        public override void Complete(ReadOnlySpan<byte> result) => _result.TrySetResult(reader.Read(result));
        public override void Fail(Exception error) => _result.TrySetException(error);
    }
}
