/*
 * Client-side proxy that turns each IDirectoryProcedures call into an RPC request. Each method
 * creates a fresh RpcFrame, writes a request header carrying the method's qualified name, appends
 * the arguments as consecutive MessagePack values, and hands the frame to the injected IRpcSender
 * with a reader for the typed result. Every method follows that same sequence and returns the
 * sender's task directly, so none of them awaits or inspects the response itself. The matching
 * dispatcher reads the arguments back by method name in the same order, so the two files must
 * change together.
 */
using System.Threading.Tasks;
using MessagePack;
using Torridor.Data.Serialization;
using Torridor.Data.Localization;
using Torridor.Rpc;

namespace Torridor.Core.Generated;

internal sealed class GeneratedDirectoryProcedures : IDirectoryProcedures
{
	/// <summary>
	/// Only stores the sender; no request is built and nothing is sent until a method is called.
	/// </summary>
	public GeneratedDirectoryProcedures(IRpcSender rpc)
	{
		this.rpc = rpc;
	}

	/// <summary>
	/// Shared by every method; each call passes it a new frame, so no frame is reused between
	/// requests.
	/// </summary>
	private IRpcSender rpc;
	public Task<string> GetTicket()
	{
		// GetTicket takes no arguments, so the header is the whole request and the writer that
		// WriteRequestHeader returns is not kept.
		var frame = new RpcFrame(256);
		RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.GetTicket");
		// The name passed here is the same string written into the header; both must equal a case
		// label in the dispatcher's Decode, or the server side returns null for the call.
		return this.rpc.SendRequest("IDirectoryProcedures.GetTicket", frame, RpcResult<string>.Reader);
	}

	public Task<PersonResult> FindPerson(string email)
	{
		var frame = new RpcFrame(256);
		// The returned writer is passed by ref to each Serialize call below, so each argument is
		// appended directly after the previous one.
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.FindPerson");
		// All serialization uses TorridorSerializer.Options; the dispatcher must decode with the
		// same options or custom types will not round-trip.
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, email, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.FindPerson", frame, RpcResult<PersonResult>.Reader);
	}

	public Task<CreateProjectResult> CreateProject(string name, string shorthand, uint color, string[] plugins, string[] memberEmails)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.CreateProject");
		// Arguments carry no names on the wire: name, shorthand, color, plugins and memberEmails
		// become five consecutive values, and the dispatcher reads exactly five back in this
		// order, so adding or reordering a parameter here without the same change there misaligns
		// every later value.
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, name, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, shorthand, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, uint>(ref writer, color, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string[]>(ref writer, plugins, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string[]>(ref writer, memberEmails, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.CreateProject", frame, RpcResult<CreateProjectResult>.Reader);
	}

	public Task<CreateProjectResult> UploadProject(byte[] backup, string fileName)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.UploadProject");
		// The whole backup array goes into this request frame ahead of the file name, so the
		// request grows with the array's length.
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, byte[]>(ref writer, backup, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, fileName, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.UploadProject", frame, RpcResult<CreateProjectResult>.Reader);
	}

	public Task<CreateUserResult> CreateUser(string email, string displayName)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.CreateUser");
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, email, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, displayName, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.CreateUser", frame, RpcResult<CreateUserResult>.Reader);
	}

	public Task<Text?> RenameUser(System.Guid userId, string name)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.RenameUser");
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, System.Guid>(ref writer, userId, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, name, TorridorSerializer.Options);
		// The reader is RpcResult<Text?>, so the caller's task yields a Text that may be null;
		// RenameUser, ChangeEmail, ChangePassword and SendCode all share this result type.
		return this.rpc.SendRequest("IDirectoryProcedures.RenameUser", frame, RpcResult<Text?>.Reader);
	}

	public Task<Text?> ChangeEmail(System.Guid userId, string email)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.ChangeEmail");
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, System.Guid>(ref writer, userId, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, email, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.ChangeEmail", frame, RpcResult<Text?>.Reader);
	}

	public Task<Text?> ChangePassword(string currentPassword, string newPassword)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.ChangePassword");
		// Order is current then new; swapping these two writes, or the two reads in the
		// dispatcher, would hand the implementation the new password as the current one.
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, currentPassword, TorridorSerializer.Options);
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string>(ref writer, newPassword, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.ChangePassword", frame, RpcResult<Text?>.Reader);
	}

	public Task<Text?> SendCode(System.Guid userId)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.SendCode");
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, System.Guid>(ref writer, userId, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.SendCode", frame, RpcResult<Text?>.Reader);
	}

	public Task<string> GetOpenError(System.Guid projectId)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.GetOpenError");
		// GetOpenError, UpdatePlugins and InstallPlugins all send the project id as their first
		// value.
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, System.Guid>(ref writer, projectId, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.GetOpenError", frame, RpcResult<string>.Reader);
	}

	public Task<string> UpdatePlugins(System.Guid projectId)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.UpdatePlugins");
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, System.Guid>(ref writer, projectId, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.UpdatePlugins", frame, RpcResult<string>.Reader);
	}

	public Task<string> InstallPlugins(System.Guid projectId, string[] keys)
	{
		var frame = new RpcFrame(256);
		var writer = RpcCodec.WriteRequestHeader(frame, RpcFrameKind.Request, "IDirectoryProcedures.InstallPlugins");
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, System.Guid>(ref writer, projectId, TorridorSerializer.Options);
		// The key array follows the project id as a second value, matching the two reads in the
		// dispatcher's InstallPlugins case.
		MessagePackSerializer.Serialize<RpcFrameWriteBuffer, string[]>(ref writer, keys, TorridorSerializer.Options);
		return this.rpc.SendRequest("IDirectoryProcedures.InstallPlugins", frame, RpcResult<string>.Reader);
	}

}
