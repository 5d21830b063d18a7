/*
 * Client-side stubs that turn each IServerProcedures call into one request frame, hand it to an
 * IRpcSender and return the sender's task unchanged, plus a MessagePack formatter factory that
 * registers itself for two types when the module loads. Every stub follows the same steps: create
 * an RpcFrame, write a Request header that carries the procedure name, serialize each argument in
 * parameter order with TorridorSerializer.Options into the buffer the header call returned, then
 * pass the frame, the same name and RpcResult<T>.Reader to SendRequest. The only state the stubs
 * share is the sender given to the constructor and the static serializer options. The factory
 * registration runs in a module initializer, so it completes before other code in this module
 * runs.
 */
namespace Torridor.Core.Generated;

using System;

/// <summary>
/// The attribute lists only Nullable&lt;Text&gt; as a root, while CreateFormatter and the
/// registration below also handle String[], which this attribute does not name.
/// </summary>
[global::MessagePack.MessagePackSerializable<Nullable<global::Torridor.Data.Localization.Text>>]
internal sealed class GeneratedDirectoryProceduresRoots : global::MessagePack.MessagePackFormatterFactory
{
	/// <summary>
	/// One shared factory object; the module initializer registers this same instance for both
	/// types, so the generic CreateFormatter is the single place that builds their formatters.
	/// </summary>
	public static readonly Torridor.Core.Generated.GeneratedDirectoryProceduresRoots Instance = new Torridor.Core.Generated.GeneratedDirectoryProceduresRoots();
	/// <summary>
	/// Matches the requested Type by exact equality and builds a new formatter on every call, typed
	/// for the caller's write and read buffer types; e.g. typeof(Text?) hits the first branch,
	/// while typeof(int?) or typeof(string[][]) passes both checks and gets null.
	/// </summary>
	public override global::System.Object CreateFormatter<TWriteBuffer, TReadBuffer>(global::System.Type type)
	{
		if (type == typeof(Nullable<Torridor.Data.Localization.Text>))
		{
			// NullableFormatter is instantiated for the requested buffer pair with Text as its
			// value type argument.
			return new global::MessagePack.Formatters.NullableFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text>();
		}
		if (type == typeof(String[]))
		{
			// String[] is the result type of GetTestDataGenerators and GetFileUrls below; elements
			// are typed as string.
			return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, string>();
		}
		// Unknown types yield null rather than an exception, so a caller must treat null as "not
		// handled here".
		return null;
	}
	/// <summary>
	/// The overload keyed by runtime Type objects always returns null, even for the two types the
	/// generic overload handles, so a lookup that arrives through this path gets nothing from this
	/// factory.
	/// </summary>
	public override global::System.Object CreateFormatter(global::System.Type writeBufferType, global::System.Type readBufferType, global::System.Type valueType)
	{
		return null;
	}
	/// <summary>
	/// Runs once when the module is loaded, before other code in it; reading Instance first
	/// triggers the class's static field initialization, so the field is set before it is
	/// registered.
	/// </summary>
	[global::System.Runtime.CompilerServices.ModuleInitializer]
	internal static void RegisterMessagePackRoots()
	{
		// Each type is registered separately against the same factory. A new branch in
		// CreateFormatter needs a matching line here, and a type registered here without a branch
		// gets null back from CreateFormatter.
		global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<Nullable<Torridor.Data.Localization.Text>>(Instance);
		global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<String[]>(Instance);
	}
}
/// <summary>
/// Stub with no state besides the sender. The methods are not async, so an exception thrown while
/// building or serializing a frame escapes the call itself instead of faulting the returned task,
/// while anything SendRequest reports later arrives through that task.
/// </summary>
internal sealed class GeneratedServerProcedures : global::Torridor.Core.IServerProcedures
{
	/// <summary>
	/// Assigned once in the constructor and never reassigned. It is stored without a null check, so
	/// a null sender only fails with a NullReferenceException at the first SendRequest, after that
	/// call's frame has already been built.
	/// </summary>
	private global::Torridor.Rpc.IRpcSender rpcSender;
	public GeneratedServerProcedures(global::Torridor.Rpc.IRpcSender rpc)
	{
		rpcSender = rpc;
	}
	/// <summary>
	/// The procedure name is written as two separate string literals, one into the header and one
	/// passed to SendRequest, so renaming one without the other leaves them disagreeing.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Core.OpenProjectResult> OpenProject(global::Torridor.Core.OpenRequest request)
	{
		// Each call builds its own frame, so concurrent calls share no buffer; every method passes
		// the same 256 whatever the size of its arguments.
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		// The header call returns the buffer through which the arguments are written; it is passed
		// by ref so each Serialize continues from where the previous one stopped.
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.OpenProject");
		// Every payload in this class uses the same TorridorSerializer.Options object, so a change
		// to those options changes every request's encoding at once.
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Core.OpenRequest>(ref buffer, request, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Core.OpenProjectResult>("IServerProcedures.OpenProject", frame, global::Torridor.Core.RpcResult<global::Torridor.Core.OpenProjectResult>.Reader);
	}
	/// <summary>
	/// Arguments go out as query, start, count with no names or argument count between them, so the
	/// order of these Serialize lines is the wire layout; e.g. swapping the start and count lines
	/// still compiles because both are int, but the values trade places in the frame.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Data.Querying.ObjectQueryResult> Query(global::Torridor.Data.Querying.ObjectQuery query, int start, int count)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.Query");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.Querying.ObjectQuery>(ref buffer, query, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, start, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, count, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Data.Querying.ObjectQueryResult>("IServerProcedures.Query", frame, global::Torridor.Core.RpcResult<global::Torridor.Data.Querying.ObjectQueryResult>.Reader);
	}
	/// <summary>
	/// Single argument: the LiveQuery is the whole payload after the header.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Core.LiveQueryResult> Subscribe(global::Torridor.Core.LiveQuery query)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.Subscribe");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Core.LiveQuery>(ref buffer, query, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Core.LiveQueryResult>("IServerProcedures.Subscribe", frame, global::Torridor.Core.RpcResult<global::Torridor.Core.LiveQueryResult>.Reader);
	}
	/// <summary>
	/// Returns EmptyResponse, so the task carries no data; the response is still read through
	/// RpcResult&lt;EmptyResponse&gt;.Reader like every other call.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Rpc.EmptyResponse> Unsubscribe(Guid id)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.Unsubscribe");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, Guid>(ref buffer, id, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Rpc.EmptyResponse>("IServerProcedures.Unsubscribe", frame, global::Torridor.Core.RpcResult<global::Torridor.Rpc.EmptyResponse>.Reader);
	}
	/// <summary>
	/// SaveResult, like ModelSaveResult and the other unqualified result types here, resolves
	/// through this namespace, its enclosing Torridor namespaces or the System using. The changeSet
	/// is written before modelVersion.
	/// </summary>
	public global::System.Threading.Tasks.Task<SaveResult> Save(global::Torridor.Data.NetworkChangeSetContainer changeSet, int modelVersion)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.Save");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.NetworkChangeSetContainer>(ref buffer, changeSet, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, modelVersion, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<SaveResult>("IServerProcedures.Save", frame, global::Torridor.Core.RpcResult<SaveResult>.Reader);
	}
	/// <summary>
	/// The edits array is serialized as one value, followed by baseModelVersion.
	/// </summary>
	public global::System.Threading.Tasks.Task<ModelSaveResult> SaveModel(global::Torridor.Data.Model.ModelEdit[] edits, int baseModelVersion)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.SaveModel");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.Model.ModelEdit[]>(ref buffer, edits, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, baseModelVersion, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<ModelSaveResult>("IServerProcedures.SaveModel", frame, global::Torridor.Core.RpcResult<ModelSaveResult>.Reader);
	}
	/// <summary>
	/// Three arguments in the order files, edits, baseModelVersion; each array is one value, and
	/// the version comes last as in SaveModel.
	/// </summary>
	public global::System.Threading.Tasks.Task<ModelSaveResult> ApplyProjectPlugin(global::Torridor.Core.PluginFile[] files, global::Torridor.Data.Model.ModelEdit[] edits, int baseModelVersion)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.ApplyProjectPlugin");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Core.PluginFile[]>(ref buffer, files, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.Model.ModelEdit[]>(ref buffer, edits, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, baseModelVersion, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<ModelSaveResult>("IServerProcedures.ApplyProjectPlugin", frame, global::Torridor.Core.RpcResult<ModelSaveResult>.Reader);
	}
	/// <summary>
	/// The CommitId is written first and then the int count; both go through the shared options.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Data.DatabaseLayer.HistoryCommitSummary[]> GetCommits(global::Torridor.Data.DatabaseLayer.CommitId before, int count)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetCommits");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.DatabaseLayer.CommitId>(ref buffer, before, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, count, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Data.DatabaseLayer.HistoryCommitSummary[]>("IServerProcedures.GetCommits", frame, global::Torridor.Core.RpcResult<global::Torridor.Data.DatabaseLayer.HistoryCommitSummary[]>.Reader);
	}
	/// <summary>
	/// Same start and count pair as Query, but placed after a CommitId instead of an ObjectQuery.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Data.DatabaseLayer.HistoryObjectChanges[]> GetCommitObjects(global::Torridor.Data.DatabaseLayer.CommitId commitId, int start, int count)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetCommitObjects");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.DatabaseLayer.CommitId>(ref buffer, commitId, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, start, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, count, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Data.DatabaseLayer.HistoryObjectChanges[]>("IServerProcedures.GetCommitObjects", frame, global::Torridor.Core.RpcResult<global::Torridor.Data.DatabaseLayer.HistoryObjectChanges[]>.Reader);
	}
	/// <summary>
	/// Three arguments of three types in fixed order: Guid, CommitId, int. A caller changing the
	/// parameter order must change these lines in step.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry[]> GetObjectHistory(Guid objId, global::Torridor.Data.DatabaseLayer.CommitId before, int count)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetObjectHistory");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, Guid>(ref buffer, objId, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.DatabaseLayer.CommitId>(ref buffer, before, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, count, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry[]>("IServerProcedures.GetObjectHistory", frame, global::Torridor.Core.RpcResult<global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry[]>.Reader);
	}
	/// <summary>
	/// The only payload is the model key string.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Core.ModelExportResult> ExportModel(string modelKey)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.ExportModel");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, modelKey, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Core.ModelExportResult>("IServerProcedures.ExportModel", frame, global::Torridor.Core.RpcResult<global::Torridor.Core.ModelExportResult>.Reader);
	}
	/// <summary>
	/// A Guid array goes in as one value, and the result type is EmptyResponse, so the task yields
	/// no data.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Rpc.EmptyResponse> GetObjData(Guid[] objs)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetObjData");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, Guid[]>(ref buffer, objs, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Rpc.EmptyResponse>("IServerProcedures.GetObjData", frame, global::Torridor.Core.RpcResult<global::Torridor.Rpc.EmptyResponse>.Reader);
	}
	public global::System.Threading.Tasks.Task<String[]> GetTestDataGenerators()
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		// No arguments, so the buffer returned by the header call is discarded and the frame
		// carries only the header.
		global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetTestDataGenerators");
		// String[] is one of the two types the factory above registers at module load.
		return rpcSender.SendRequest<String[]>("IServerProcedures.GetTestDataGenerators", frame, global::Torridor.Core.RpcResult<String[]>.Reader);
	}
	public global::System.Threading.Tasks.Task<SaveResult> GenerateTestData(string generatorName)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GenerateTestData");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, generatorName, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<SaveResult>("IServerProcedures.GenerateTestData", frame, global::Torridor.Core.RpcResult<SaveResult>.Reader);
	}
	/// <summary>
	/// One Guid argument; the result is a Guid array read through RpcResult&lt;Guid[]&gt;.Reader.
	/// </summary>
	public global::System.Threading.Tasks.Task<Guid[]> GetBreadcrumbsForObj(Guid startEntityId)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetBreadcrumbsForObj");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, Guid>(ref buffer, startEntityId, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<Guid[]>("IServerProcedures.GetBreadcrumbsForObj", frame, global::Torridor.Core.RpcResult<Guid[]>.Reader);
	}
	/// <summary>
	/// bucket is written before key; swapping the two string arguments would compile but change
	/// their places in the frame.
	/// </summary>
	public global::System.Threading.Tasks.Task<BlobResponse> GetBlob(string bucket, string key)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetBlob");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, bucket, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, key, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<BlobResponse>("IServerProcedures.GetBlob", frame, global::Torridor.Core.RpcResult<BlobResponse>.Reader);
	}
	/// <summary>
	/// The blob array is a single value; the result is read as String[], the type the factory above
	/// also registers.
	/// </summary>
	public global::System.Threading.Tasks.Task<String[]> GetFileUrls(global::Torridor.BaseModel.Values.HeldBlob[] files)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.GetFileUrls");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.BaseModel.Values.HeldBlob[]>(ref buffer, files, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<String[]>("IServerProcedures.GetFileUrls", frame, global::Torridor.Core.RpcResult<String[]>.Reader);
	}
	/// <summary>
	/// Four arguments in the order bucket, key, data, contentType; three are strings, so only their
	/// position in the frame tells them apart.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Rpc.EmptyResponse> PutBlob(string bucket, string key, byte[] data, string contentType)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.PutBlob");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, bucket, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, key, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		// The whole byte array goes into the frame as one value, in a frame started with the same
		// 256 as every other call.
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, byte[]>(ref buffer, data, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, contentType, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Rpc.EmptyResponse>("IServerProcedures.PutBlob", frame, global::Torridor.Core.RpcResult<global::Torridor.Rpc.EmptyResponse>.Reader);
	}
	/// <summary>
	/// data comes before fileName, the reverse of PutBlob's order, where the bucket and key strings
	/// precede the bytes.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.BaseModel.Values.BlobHandle> UploadFile(byte[] data, string fileName)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.UploadFile");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, byte[]>(ref buffer, data, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, fileName, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.BaseModel.Values.BlobHandle>("IServerProcedures.UploadFile", frame, global::Torridor.Core.RpcResult<global::Torridor.BaseModel.Values.BlobHandle>.Reader);
	}
	public global::System.Threading.Tasks.Task<byte[]> DownloadBackup()
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		// No arguments: only the header is written and the returned buffer is dropped; the result
		// comes back as a byte array.
		global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.DownloadBackup");
		return rpcSender.SendRequest<byte[]>("IServerProcedures.DownloadBackup", frame, global::Torridor.Core.RpcResult<byte[]>.Reader);
	}
	/// <summary>
	/// A single string argument; the result is a MembershipResult, as in RemoveMember.
	/// </summary>
	public global::System.Threading.Tasks.Task<MembershipResult> AddMember(string email)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.AddMember");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, email, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<MembershipResult>("IServerProcedures.AddMember", frame, global::Torridor.Core.RpcResult<MembershipResult>.Reader);
	}
	/// <summary>
	/// Same result type as AddMember, but keyed by a Guid instead of a string.
	/// </summary>
	public global::System.Threading.Tasks.Task<MembershipResult> RemoveMember(Guid accountId)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.RemoveMember");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, Guid>(ref buffer, accountId, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<MembershipResult>("IServerProcedures.RemoveMember", frame, global::Torridor.Core.RpcResult<MembershipResult>.Reader);
	}
	/// <summary>
	/// Four arguments in the order key, objId, input, modelVersion, mixing string, Guid, change set
	/// and int; like Save, the model version comes after the change set.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Core.CommandRunResult> RunCommand(string key, Guid objId, global::Torridor.Data.NetworkChangeSetContainer input, int modelVersion)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.RunCommand");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, string>(ref buffer, key, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, Guid>(ref buffer, objId, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, global::Torridor.Data.NetworkChangeSetContainer>(ref buffer, input, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, int>(ref buffer, modelVersion, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Core.CommandRunResult>("IServerProcedures.RunCommand", frame, global::Torridor.Core.RpcResult<global::Torridor.Core.CommandRunResult>.Reader);
	}
	/// <summary>
	/// A Guid array as the only argument; the result is an array of CommandOnObj read through
	/// RpcResult&lt;CommandOnObj[]&gt;.Reader.
	/// </summary>
	public global::System.Threading.Tasks.Task<global::Torridor.Core.CommandOnObj[]> CommandAvailability(Guid[] objIds)
	{
		var frame = new global::Torridor.Rpc.RpcFrame(256);
		var buffer = global::Torridor.Rpc.RpcCodec.WriteRequestHeader(frame, global::Torridor.Rpc.RpcFrameKind.Request, "IServerProcedures.CommandAvailability");
		global::MessagePack.MessagePackSerializer.Serialize<global::Torridor.Rpc.RpcFrameWriteBuffer, Guid[]>(ref buffer, objIds, global::Torridor.Data.Serialization.TorridorSerializer.Options);
		return rpcSender.SendRequest<global::Torridor.Core.CommandOnObj[]>("IServerProcedures.CommandAvailability", frame, global::Torridor.Core.RpcResult<global::Torridor.Core.CommandOnObj[]>.Reader);
	}
}
