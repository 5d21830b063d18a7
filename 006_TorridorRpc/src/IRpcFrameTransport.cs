namespace Torridor.Rpc;

/// <summary>Sends and receives whole frames over one connection.</summary>
interface IRpcFrameTransport : IAsyncDisposable
{
    /// <summary>
    /// A false result means the connection is lost. The frame is consumed either way.
    /// </summary>
    ValueTask<bool> SendFrameAsync(RpcFrame frame, CancellationToken cancellationToken = default);
    /// <summary>
    /// A null result ends the receive loop. A returned frame belongs to the caller, who must
    /// dispose it.
    /// </summary>
    ValueTask<RpcFrame?> ReceiveFrameAsync(CancellationToken cancellationToken = default);
}
