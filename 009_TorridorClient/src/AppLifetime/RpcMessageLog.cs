using System.Collections.Concurrent;
using System.Diagnostics;
using Torridor.Rpc;
using Torridor.Ui;

namespace Torridor.Client.AppLifetime;

/// <summary>One correlated RPC exchange as the log shows it: the request matched to its response (or fault), with both
/// halves' size and the round trip time. A request that faulted at dispatch has no response — and the absence is itself
/// the record "the call was made, the host rejected it".</summary>
internal sealed class RpcMessageEntry
{
    public long Sequence;
    public bool IsOutgoing => Kind is RpcTraceKind.RequestSent or RpcTraceKind.NotificationSent;
    public string Connection = "";
    public RpcTraceKind Kind;
    public string MethodName = "";
    public DateTime TimestampUtc;
    public Guid RequestId;
    public int RequestBytes;
    public int ResponseBytes;
    /// <summary>Round trip in milliseconds; 0 while the call is still in flight (the detail panel refreshes).</summary>
    public double DurationMs;
    /// <summary>False while a request awaits its response.</summary>
    public bool IsComplete;
    public string? Error;
    /// <summary>The call's full frame bytes (header + payload), as captured from the stream — the inspector decodes it
    /// into the call's arguments and the response's value. Nulled for an exchange whose half is too large to keep (a
    /// thumbnail batch): the summary line survives, the per-value panel says the size and refuses.</summary>
    public byte[]? RequestFrame;
    public byte[]? ResponseFrame;
    /// <summary>The request's capture timestamp (a <see cref="Stopwatch"/> tick count); the response's capture time
    /// minus this is the round trip, immune to the main thread's own scheduling.</summary>
    internal long StartTicks;
}

/// <summary>One line of the RPC message log: find a call, scroll to it, and open its message tree to see exactly what
/// each parameter and the response look like — the dev tool's window onto the wire itself. A bounded ring: the log is
/// a window onto recent traffic, not a history; the client's flight recorder says what the calls DID.</summary>
/// <remarks>
/// Capture happens on the calling thread (under the lock) — thousands of calls a minute, a dictionary lookup and a
/// ring write each. Rendering (<see cref="CopyTo"/>) copies the ring on the main thread once per frame.
/// </remarks>
internal sealed class RpcMessageLog
{
    /// <summary>
    /// Checked without the lock on every event; when false, events are dropped before any locking
    /// or copying.
    /// </summary>
    public volatile bool Recording;
    /// <summary>One connection's view of the shared log: stamped at its channel creation (the server side stamps once
    /// per accepted connection) so every entry says which peer carried the call.</summary>
    public IRpcObserver For(string connection) => new ConnectionObserver(this, connection);

    /// <summary>
    /// Ring size: the 513th entry overwrites the oldest.
    /// </summary>
    public const int Capacity = 512;

    private readonly Lock _lock = new();
    private readonly RpcMessageEntry?[] _ring = new RpcMessageEntry[Capacity];
    private readonly Dictionary<Guid, RpcMessageEntry> _openRequests = [];
    private int _writeIndex;
    private int _count;
    private long _sequence;

    /// <summary>A call's payload as captured from the stream: its bytes (header + payload, the form the decoder takes
    /// whole), kept only up to 1 MiB — a thumbnail batch (32 screenshots) passes through unretained, the summary line
    /// surviving but the panel refusing to decode it.</summary>
    private static byte[]? Keep(ReadOnlyMemory<byte> frame) =>
        frame.Length is > 0 and <= 1024 * 1024 ? frame.ToArray() : null;

    /// <summary>The ring's recorder, stamped with its connection.</summary>
    private sealed class ConnectionObserver(RpcMessageLog log, string connection) : IRpcObserver
    {
        public void OnEvent(in RpcTraceEvent e)
        {
            // Entries record the connection name given at creation, so one log can interleave
            // several peers.
            if (log.Recording) log.OnEvent(e, connection);
        }
        void IRpcObserver.OnEvent(in RpcTraceEvent e) => OnEvent(e);
    }

    private void OnEvent(in RpcTraceEvent e, string connection)
    {
        using (_lock.EnterScope())
        {
            switch (e.Kind)
            {
                case RpcTraceKind.RequestSent or RpcTraceKind.RequestReceived:
                {
                    RpcMessageEntry entry = Append(e, connection);
                    entry.RequestBytes = e.FrameBytes;
                        entry.RequestFrame = Keep(e.Frame);

                    // Only requests with an id can be matched to a response; others stay
                    // incomplete until overwritten.
                    if (e.RequestId != Guid.Empty) _openRequests[e.RequestId] = entry;
                    break;
                }
                case RpcTraceKind.NotificationSent or RpcTraceKind.NotificationReceived:
                {
                    RpcMessageEntry entry = Append(e, connection);
                    entry.RequestBytes = e.FrameBytes;
                        entry.RequestFrame = Keep(e.Frame);
                    entry.IsComplete = true;

                    break;
                }
                case RpcTraceKind.ResponseSent or RpcTraceKind.ResponseReceived:
                {
                    // A response whose request was never logged (recording off, cleared, or
                    // overwritten) gets its own entry, with a duration measured from its own
                    // timestamp, so about 0.
                    RpcMessageEntry entry = TakeOpenRequest(e.RequestId) ?? Append(e, connection);

                    entry.ResponseBytes = e.FrameBytes;
                        entry.ResponseFrame = Keep(e.Frame);
                    // Both timestamps are Stopwatch ticks from the events, so the duration
                    // excludes time spent waiting for the lock.
                    entry.DurationMs = Stopwatch.GetElapsedTime(entry.StartTicks, e.Timestamp).TotalMilliseconds;
                    entry.IsComplete = true;
                    break;
                }
                case RpcTraceKind.ResponseFault:
                {
                    RpcMessageEntry entry = TakeOpenRequest(e.RequestId) ?? Append(e, connection);

                    entry.Error = e.Error?.Message ?? UiText.DispatchFailed;
                    entry.DurationMs = Stopwatch.GetElapsedTime(entry.StartTicks, e.Timestamp).TotalMilliseconds;
                    entry.IsComplete = true;
                    break;
                }
                default:
                    Append(e, connection).IsComplete = true;
                    break;
            }
        }
    }

    /// <summary>Copies the ring, oldest first, into <paramref name="dest"/> (cleared first) under the lock — the
    /// renderer's only access besides <see cref="Clear"/>.</summary>
    public void CopyTo(List<RpcMessageEntry> dest)
    {
        dest.Clear();
        using (_lock.EnterScope())
        {
            // Before the ring fills, the oldest entry is slot 0; after that it is the next slot to
            // be written.
            int first = _count < Capacity ? 0 : _writeIndex;
            for (int i = 0; i < _count; i++)
                dest.Add(_ring[(first + i) % Capacity]!);
        }
    }

    public void Clear()
    {
        using (_lock.EnterScope())
        {
            // _sequence is not reset, so sequence numbers keep rising across a clear.
            Array.Clear(_ring);
            _openRequests.Clear();
            _writeIndex = 0;
            _count = 0;
        }
    }

    private RpcMessageEntry Append(in RpcTraceEvent e, string connection)
    {
        // The slot being overwritten may still be in flight (a request supplanted by 512 newer messages): forget it so
        // a late response can't complete a reused slot.
        RpcMessageEntry? overwritten = _ring[_writeIndex];

        // Without this removal, a late response would complete an entry that has already left the
        // ring.
        if (overwritten?.RequestId is { } openId && openId != Guid.Empty)
            _openRequests.Remove(openId);

        var entry = new RpcMessageEntry
        {
            Sequence = _sequence++,
            Connection = connection,
            Kind = e.Kind,
            TimestampUtc = DateTime.UtcNow,
            RequestId = e.RequestId,
            MethodName = e.MethodName ?? "",
            StartTicks = e.Timestamp,
        };

        _ring[_writeIndex] = entry;
        // Wraps at Capacity; _count stops at Capacity while _writeIndex keeps cycling.
        _writeIndex = (_writeIndex + 1) % Capacity;
        if (_count < Capacity) _count++;

        return entry;
    }

    private RpcMessageEntry? TakeOpenRequest(Guid requestId) =>
        requestId != Guid.Empty && _openRequests.Remove(requestId, out RpcMessageEntry? entry) ? entry : null;
}
