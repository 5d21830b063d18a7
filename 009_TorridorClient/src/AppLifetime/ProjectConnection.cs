using Torridor.Core;
using Torridor.Core.Generated;
using Torridor.Rpc;

namespace Torridor.Client.AppLifetime;

/// The client's RPC endpoint on a project's connection.
internal sealed class ProjectConnection : IAsyncDisposable
{
    private readonly RpcConnection _rpc;

    public ProjectConnection(IRpcFrameTransport transport, IRpcObserver? observer = null)
    {
        // The client serves no procedures of its own, so incoming calls go to a null dispatcher.
        _rpc = new RpcConnection(transport, NullRpcDispatcher.Instance, observer);
        ServerProcedures = new GeneratedServerProcedures(_rpc.Endpoint);
    }

    public IServerProcedures ServerProcedures { get; }

    public ValueTask DisposeAsync() => _rpc.DisposeAsync();
}
