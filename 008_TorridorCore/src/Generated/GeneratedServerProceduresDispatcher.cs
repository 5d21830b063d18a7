/*
 * Turns an incoming RPC request, given as a method name plus a MessagePack payload, into a
 * deferred call on an IServerProcedures implementation. Decode matches the name, reads that
 * method's arguments from the shared reader right away, and returns an RpcCall whose delegate
 * invokes the implementation only when it is run. Each result goes through Wrap, which awaits the
 * implementation's task and packages the value with a callback that serializes it later. Unknown
 * names yield null rather than an exception.
 */
using System.Threading.Tasks;
using MessagePack;
using SerializerFoundation;
using Torridor.Data.Serialization;
using Torridor.Rpc;

namespace Torridor.Core.Generated
{
    /// <summary>
    /// Dispatcher for <see cref="IServerProcedures"/>: decodes the request arguments by method name
    /// and calls into the implementation.
    /// </summary>
    internal sealed class GeneratedServerProceduresDispatcher : IRpcDispatcher
    {
        /// <summary>
        /// Implementation that every decoded call targets; the lambdas capture this field, so the
        /// implementation is reached only when an RpcCall's delegate runs, never during Decode.
        /// </summary>
        private readonly IServerProcedures impl;
        public GeneratedServerProceduresDispatcher(IServerProcedures impl) { this.impl = impl; }
        /// <summary>
        /// Arguments are read one after another from the same reader, passed by ref, so each
        /// Deserialize advances past one value and the order of reads must match the order the
        /// caller wrote them. Decoding is eager and invocation is deferred: a malformed payload
        /// makes Deserialize throw here, before any implementation method is called.
        /// </summary>
        public RpcCall? Decode(string methodName, ref ReadOnlySpanReadBuffer reader) {
            // Names are matched by exact, case-sensitive string comparison against the
            // interface-qualified form, for example "IServerProcedures.Query"; a bare "Query"
            // falls to the default branch.
            switch (methodName) {
                // The decoded request is held in a local that the lambda captures, so the argument
                // value is fixed at decode time and stays the same whenever the call is run.
                case "IServerProcedures.OpenProject": { var p_request = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, OpenRequest>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<OpenProjectResult>(impl.OpenProject(p_request))); }
                // Three values are read in the order query, start, count; with the two ints
                // swapped on the sending side, start and count would be silently exchanged, since
                // both have the same type.
                case "IServerProcedures.Query": { var p_query = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.Querying.ObjectQuery>(ref reader, TorridorSerializer.Options); var p_start = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); var p_count = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<global::Torridor.Data.Querying.ObjectQueryResult>(impl.Query(p_query, p_start, p_count))); }
                case "IServerProcedures.Subscribe": { var p_query = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, LiveQuery>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<LiveQueryResult>(impl.Subscribe(p_query))); }
                case "IServerProcedures.Unsubscribe": { var p_id = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::System.Guid>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<Torridor.Rpc.EmptyResponse>(impl.Unsubscribe(p_id))); }
                // Unlike the read-only calls, this one passes true as the second RpcCall argument;
                // the same is done for SaveModel, ApplyProjectPlugin, ExportModel,
                // GenerateTestData, PutBlob, UploadFile, AddMember, RemoveMember and RunCommand.
                case "IServerProcedures.Save": { var p_changeSet = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.NetworkChangeSetContainer>(ref reader, TorridorSerializer.Options); var p_modelVersion = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<SaveResult>(impl.Save(p_changeSet, p_modelVersion)), true); }
                case "IServerProcedures.SaveModel": { var p_edits = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.Model.ModelEdit[]>(ref reader, TorridorSerializer.Options); var p_baseModelVersion = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<ModelSaveResult>(impl.SaveModel(p_edits, p_baseModelVersion)), true); }
                // Reads the plugin files first, then the model edits, then the base model version,
                // matching the parameter order of ApplyProjectPlugin.
                case "IServerProcedures.ApplyProjectPlugin": { var p_files = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, PluginFile[]>(ref reader, TorridorSerializer.Options); var p_edits = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.Model.ModelEdit[]>(ref reader, TorridorSerializer.Options); var p_baseModelVersion = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<ModelSaveResult>(impl.ApplyProjectPlugin(p_files, p_edits, p_baseModelVersion)), true); }
                case "IServerProcedures.GetCommits": { var p_before = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>(ref reader, TorridorSerializer.Options); var p_count = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<global::Torridor.Data.DatabaseLayer.HistoryCommitSummary[]>(impl.GetCommits(p_before, p_count))); }
                case "IServerProcedures.GetCommitObjects": { var p_commitId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>(ref reader, TorridorSerializer.Options); var p_start = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); var p_count = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<global::Torridor.Data.DatabaseLayer.HistoryObjectChanges[]>(impl.GetCommitObjects(p_commitId, p_start, p_count))); }
                // The object id comes before the commit cursor and the count, which is a different
                // order from GetCommits, where the cursor is read first.
                case "IServerProcedures.GetObjectHistory": { var p_objId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::System.Guid>(ref reader, TorridorSerializer.Options); var p_before = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>(ref reader, TorridorSerializer.Options); var p_count = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry[]>(impl.GetObjectHistory(p_objId, p_before, p_count))); }
                case "IServerProcedures.ExportModel": { var p_modelKey = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<ModelExportResult>(impl.ExportModel(p_modelKey)), true); }
                // The result type is EmptyResponse, so only completion of the task is reported
                // back, and no data from the implementation is encoded.
                case "IServerProcedures.GetObjData": { var p_objs = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::System.Guid[]>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<Torridor.Rpc.EmptyResponse>(impl.GetObjData(p_objs))); }
                // No parameters, so nothing is read from the reader and no braces are needed for
                // locals; any bytes in the payload are left unread.
                case "IServerProcedures.GetTestDataGenerators": return new RpcCall(() => Wrap<string[]>(impl.GetTestDataGenerators()));
                case "IServerProcedures.GenerateTestData": { var p_generatorName = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<SaveResult>(impl.GenerateTestData(p_generatorName)), true); }
                case "IServerProcedures.GetBreadcrumbsForObj": { var p_startEntityId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::System.Guid>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<global::System.Guid[]>(impl.GetBreadcrumbsForObj(p_startEntityId))); }
                case "IServerProcedures.GetBlob": { var p_bucket = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); var p_key = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<BlobResponse>(impl.GetBlob(p_bucket, p_key))); }
                case "IServerProcedures.GetFileUrls": { var p_files = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.BaseModel.Values.HeldBlob[]>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<string[]>(impl.GetFileUrls(p_files))); }
                // Four values are read in order: bucket, key, the raw bytes as one byte array,
                // then the content type.
                case "IServerProcedures.PutBlob": { var p_bucket = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); var p_key = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); var p_data = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, byte[]>(ref reader, TorridorSerializer.Options); var p_contentType = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<Torridor.Rpc.EmptyResponse>(impl.PutBlob(p_bucket, p_key, p_data, p_contentType)), true); }
                case "IServerProcedures.UploadFile": { var p_data = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, byte[]>(ref reader, TorridorSerializer.Options); var p_fileName = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<global::Torridor.BaseModel.Values.BlobHandle>(impl.UploadFile(p_data, p_fileName)), true); }
                // Takes no arguments; the backup bytes returned by the implementation are
                // serialized as a single byte array in the response.
                case "IServerProcedures.DownloadBackup": return new RpcCall(() => Wrap<byte[]>(impl.DownloadBackup()));
                case "IServerProcedures.AddMember": { var p_email = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<MembershipResult>(impl.AddMember(p_email)), true); }
                case "IServerProcedures.RemoveMember": { var p_accountId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::System.Guid>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<MembershipResult>(impl.RemoveMember(p_accountId)), true); }
                // Reads four values in order: command key, object id, input change set, then model
                // version; the change set is decoded fully before the int that follows it can be
                // read.
                case "IServerProcedures.RunCommand": { var p_key = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options); var p_objId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::System.Guid>(ref reader, TorridorSerializer.Options); var p_input = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::Torridor.Data.NetworkChangeSetContainer>(ref reader, TorridorSerializer.Options); var p_modelVersion = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, int>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<CommandRunResult>(impl.RunCommand(p_key, p_objId, p_input, p_modelVersion)), true); }
                case "IServerProcedures.CommandAvailability": { var p_objIds = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, global::System.Guid[]>(ref reader, TorridorSerializer.Options); return new RpcCall(() => Wrap<CommandOnObj[]>(impl.CommandAvailability(p_objIds))); }
                // Returning null leaves the reader where it was and lets the caller decide how to
                // report an unknown method.
                default: return null;
            }
        }
        /// <summary>
        /// Awaits the implementation's task without resuming on the captured synchronization
        /// context, then captures the result in a closure so encoding can run later against a
        /// buffer the caller supplies. If the implementation's task faults, the await rethrows, the
        /// returned task faults too, and no EncodeResponse is produced.
        /// </summary>
        private static async Task<RpcDispatchResult> Wrap<T>(Task<T> t) {
            var r = await t.ConfigureAwait(false);
            // md is passed by ref to RpcCodec.EncodeResponse so that the codec writes into the
            // caller's buffer rather than into a copy; the same serializer options used for
            // decoding are used here.
            return new RpcDispatchResult { EncodeResponse = md => RpcCodec.EncodeResponse(ref md, r, TorridorSerializer.Options) };
        }
    }
}
