namespace Torridor.Core.Generated;
#nullable enable

using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Threading;
using global::System.Threading.Tasks;
using global::MessagePack;
using global::Torridor.Data;
using global::Torridor.Data.Serialization;
using global::Torridor.Rpc;
using global::Torridor.Diagnostics;
using global::SerializerFoundation;

internal sealed class GeneratedClientProceduresDispatcher : IRpcDispatcher {
    private IClientProcedures _impl;
    public GeneratedClientProceduresDispatcher(IClientProcedures impl) { _impl = impl; }
    public RpcCall? Decode(string methodName, ref ReadOnlySpanReadBuffer reader) {
        switch (methodName) {
            case "IClientProcedures.SendChangeSet": {
                var p_changeSet = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.NetworkChangeSetContainer>(ref reader, TorridorSerializer.Options);
                var p_objs = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Core.NetworkObjContainer>(ref reader, TorridorSerializer.Options);
                var p_queries = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Core.LiveQueryResult[]>(ref reader, TorridorSerializer.Options);
                var p_commitId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>(ref reader, TorridorSerializer.Options);
                return new RpcCall(() => { _impl.SendChangeSet(p_changeSet,p_objs,p_queries,p_commitId);
                return RpcDispatchResult.Empty; }, false);
            }
            case "IClientProcedures.SendBuild": {
                var p_modelId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
                var p_model = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, byte[]>(ref reader, TorridorSerializer.Options);
                var p_pluginsId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
                var p_plugins = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, byte[]>(ref reader, TorridorSerializer.Options);
                return new RpcCall(() => { _impl.SendBuild(p_modelId,p_model,p_pluginsId,p_plugins);
                return RpcDispatchResult.Empty; }, false);
            }
            default: return null;
        }
    }
    private static async Task<RpcDispatchResult> Wrap<T>(Task<T> t) { var r = await t.ConfigureAwait(false); return new RpcDispatchResult { EncodeResponse = m => RpcCodec.EncodeResponse(m, r, TorridorSerializer.Options) }; }
}
