using Torridor.Client.Shared;
using System.Net.WebSockets;
using Torridor.Rpc;
using Torridor.Ui;

namespace Torridor.Client.AppLifetime;

/// Test hooks on the project connection: simulated round trip, bandwidth cap, and being
/// offline (refusing new connections and dropping live ones).
internal sealed class NetworkConditions : IProjectServer
{
    private readonly IProjectServer _inner;
    private readonly Lock _lock = new();
    private readonly HashSet<Transport> _live = [];
    private volatile bool _offline;

    public volatile int RoundTripMs;
    public volatile int BytesPerSecond;

    public NetworkConditions(IProjectServer inner) => _inner = inner;

    public bool Offline
    {
        get => _offline;
        set
        {
            _offline = value;
            if (!value) return;
            Transport[] live;
            // A snapshot is taken so disposal, which removes from the set under the lock, doesn't
            // change the set while it is enumerated.
            using (_lock.EnterScope()) live = [.. _live];
            foreach (var transport in live) _ = transport.DisposeAsync();
        }
    }

    public async Task<IRpcFrameTransport> Connect(Guid projectId, CancellationToken cancellationToken)
    {
        // New connections are refused while offline.
        if (_offline) throw new IOException(UiText.OfflineNetworkDebugTool);
        var inner = await _inner.Connect(projectId, cancellationToken).ConfigureAwait(false);
        var transport = new Transport(inner, this);
        using (_lock.EnterScope()) _live.Add(transport);
        // Offline may have been switched on during the connect, after the snapshot missed this
        // transport, so it is checked again once registered.
        if (_offline) await transport.DisposeAsync();
        return transport;
    }

    // Each frame is delayed by half the round trip plus the transfer time of its body.
    private Task Delay(int bytes)
    {
        // E.g. 200 ms round trip and 10,000 bytes at 5,000 B/s gives 100 + 2000 = 2100 ms; a cap
        // of 0 or less means no bandwidth delay.
        var ms = RoundTripMs / 2 + (BytesPerSecond > 0 ? (int)((long)bytes * 1000 / BytesPerSecond) : 0);
        return ms > 0 ? Task.Delay(ms) : Task.CompletedTask;
    }

    private sealed class Transport(IRpcFrameTransport inner, NetworkConditions conditions)
        : IRpcFrameTransport
    {
        public async ValueTask<bool> SendFrameAsync(RpcFrame frame, CancellationToken cancellationToken = default)
        {
            await conditions.Delay(frame.BodyLength).ConfigureAwait(false);
            return await inner.SendFrameAsync(frame, cancellationToken).ConfigureAwait(false);
        }

        public async ValueTask<RpcFrame?> ReceiveFrameAsync(CancellationToken cancellationToken = default)
        {
            var frame = await inner.ReceiveFrameAsync(cancellationToken).ConfigureAwait(false);
            // A null frame, end of stream, returns at once without delay.
            if (frame is not null) await conditions.Delay(frame.BodyLength).ConfigureAwait(false);
            return frame;
        }

        public ValueTask DisposeAsync()
        {
            using (conditions._lock.EnterScope()) conditions._live.Remove(this);
            return inner.DisposeAsync();
        }
    }
}
