using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Torridor.Diagnostics;

namespace Torridor.Rpc;

/// <summary>
///     One live RPC connection: an <see cref="RpcEndpoint"/> driving an <see cref="IRpcFrameTransport"/>, plus the background
///     <see cref="RpcEndpoint.RunAsync"/> loop. Disposing it cancels the loop and disposes the transport.
/// </summary>
sealed class RpcConnection : IAsyncDisposable
{
    readonly IRpcFrameTransport _transport;
    readonly CancellationTokenSource _cancellation = new();
    readonly Task _run;

    public RpcEndpoint Endpoint { get; }

    public RpcConnection(IRpcFrameTransport transport, IRpcDispatcher dispatcher,
        IRpcObserver? observer = null)
    {
        _transport = transport;
        Endpoint = new RpcEndpoint(dispatcher) { Observer = observer };
        // The receive loop starts as soon as the connection is constructed.
        _run = Endpoint.RunAsync(transport, _cancellation.Token);
    }

    public async ValueTask DisposeAsync()
    {
        await _cancellation.CancelAsync();
        // The transport is disposed before awaiting the loop, so a loop waiting on the transport
        // can finish.
        await _transport.DisposeAsync();
        try
        {
            await _run;
        }
        catch (OperationCanceledException) when (_cancellation.IsCancellationRequested)
        {
            // The loop was cancelled above: that is the dispose, not a fault.
        }
        catch (Exception e)
        {
            Logging.LogException(e);
        }

        // The token source is disposed only after the loop has completed, because the loop held
        // its token.
        _cancellation.Dispose();
    }
}
