using System;
using MessagePack;
using Torridor.Data.Serialization;
using Torridor.Rpc;
using Torridor.Ui.Host;

using Torridor.Core.Generated;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared;
using Torridor.Core;

namespace Torridor.Client.ConnectionLifetime;

/// <summary>
/// <para>One server connection, from starting until ending.</para>
/// </summary>
sealed class Connection : IDisposable
{
    public readonly ScopeSynchronizationContext Context;
    public readonly RpcEndpoint RpcEndpoint;
    public readonly IServerProcedures ServerProcedures;
    public readonly ClientObjStore ClientObjStore;
    public readonly ClientProcedures ClientProcedures;

    public readonly System.Threading.CancellationTokenSource Cancellation = new();
    private readonly ProjectSync _sync;

    public Connection(ProjectSync sync, IRpcObserver observer)
    {
        _sync = sync;
        Context = new ScopeSynchronizationContext(sync.Context);
        ClientProcedures = new ClientProcedures(sync);
        // Responses go through ObjsFromResponses, which applies any objects they carry before
        // callers see the results.
        RpcEndpoint = new RpcEndpoint(new GeneratedClientProceduresDispatcher(ClientProcedures), new ObjsFromResponses(sync), 7)
        {
            Observer = observer,
        };
        ServerProcedures = new GeneratedServerProcedures(RpcEndpoint);
        // This takes the sync's server procedures, not the ServerProcedures made just above.
        ClientObjStore = new ClientObjStore(Context, sync.ServerProcedures);
    }

    /// <summary>
    /// <para>Connects to the project and runs the endpoint until the connection ends or is cancelled.</para>
    /// </summary>
    public async Task RunAsync(IProjectServer server, Guid projectId)
    {
        await using var transport = await server.Connect(projectId, Cancellation.Token);
        await RpcEndpoint.RunAsync(transport, Cancellation.Token);
    }

    public void Dispose()
    {
        // The context is ended before the token is cancelled.
        Context.End();
        Cancellation.Cancel();
    }

    /// <summary>
    /// <para>Applies the objects attached to a response to the environment's store.</para>
    /// </summary>
    private sealed class ObjsFromResponses(ProjectSync sync) : IRpcPipeline
    {
        public void BeforeRequest()
        {
        }

        public byte[]? AfterRequest() => null;

        public void OnResponse(byte[]? attachment)
        {
            // A null or empty attachment means no objects came back, so there is nothing to
            // deserialize.
            if (attachment is not { Length: > 0 })
                return;
            // The applied objects may be open for editing somewhere.
            NetworkObjContainer.Apply(
                MessagePackSerializer.Deserialize<NetworkObjContainer>(attachment, TorridorSerializer.Options),
                sync.Environment);
            sync.RefreshEditSessions();
        }
    }
}
