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

internal sealed class GeneratedClientProcedures : IClientProcedures {
    private global::Torridor.Rpc.IRpcSender _rpc;
    public GeneratedClientProcedures(global::Torridor.Rpc.IRpcSender rpc) { _rpc = rpc; }
    public void SendChangeSet(global::Torridor.Data.NetworkChangeSetContainer changeSet,global::Torridor.Core.NetworkObjContainer objs,global::Torridor.Core.LiveQueryResult[] queries,global::Torridor.Data.DatabaseLayer.CommitId commitId) {
            var _frame = new global::Torridor.Rpc.RpcFrame(256); var _w = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(_frame, global::Torridor.Rpc.RpcFrameKind.Notification, "IClientProcedures.SendChangeSet");
            MessagePackSerializer.Serialize(ref _w, changeSet, TorridorSerializer.Options);
            MessagePackSerializer.Serialize(ref _w, objs, TorridorSerializer.Options);
            MessagePackSerializer.Serialize(ref _w, queries, TorridorSerializer.Options);
            MessagePackSerializer.Serialize(ref _w, commitId, TorridorSerializer.Options);
            _rpc.SendNotification("IClientProcedures.SendChangeSet", _frame);
        }
    public void SendBuild(string modelId,byte[] model,string pluginsId,byte[] plugins) {
            var _frame = new global::Torridor.Rpc.RpcFrame(256); var _w = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(_frame, global::Torridor.Rpc.RpcFrameKind.Notification, "IClientProcedures.SendBuild");
            MessagePackSerializer.Serialize(ref _w, modelId, TorridorSerializer.Options);
            MessagePackSerializer.Serialize(ref _w, model, TorridorSerializer.Options);
            MessagePackSerializer.Serialize(ref _w, pluginsId, TorridorSerializer.Options);
            MessagePackSerializer.Serialize(ref _w, plugins, TorridorSerializer.Options);
            _rpc.SendNotification("IClientProcedures.SendBuild", _frame);
        }
}
