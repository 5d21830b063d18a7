namespace Torridor.Rpc;

/// <summary>One observable event on a channel.</summary>
enum RpcTraceKind : byte
{
    RequestQueued,
    NotificationQueued,
    RequestReceived,
    NotificationReceived,
    ResponseSent,
    ResponseReceived,
    DispatchFailed,
    Connected,
    Disconnected,
    // The names the client's message log uses for the same events.
    RequestSent = RequestQueued,
    NotificationSent = NotificationQueued,
    Notification = NotificationReceived,
    Broadcast = NotificationSent,
    /// <summary>A request that failed: the dispatch threw, or the answer came back as an error.</summary>
    ResponseFault = DispatchFailed,
}

/// <summary>One trace event, passed to an <see cref="IRpcObserver"/>.</summary>
readonly struct RpcTraceEvent
{
    /// <summary>
    /// This is set through the init-only Elapsed property and has no getter.
    /// </summary>
    readonly TimeSpan _elapsed;

    public required RpcTraceKind Kind { get; init; }
    public long Timestamp { get; init; }
    public Guid RequestId { get; init; }
    public string? MethodName { get; init; }
    /// <summary>The frame body size.</summary>
    public int FrameBytes { get; init; }
    /// <summary>
    /// Elapsed can be set but not read back from the event.
    /// </summary>
    public TimeSpan Elapsed { init => _elapsed = value; }
    /// <summary>The frame bytes, when the event carries them.</summary>
    public ReadOnlyMemory<byte> Frame { get; init; }
    /// <summary>The fault, for failure events.</summary>
    public Exception? Error { get; init; }
}
