/*
 * Server-side counterpart of the request proxy. Decode maps a method name to the matching
 * IDirectoryProcedures call, reads that method's arguments from the buffer in the order the proxy
 * wrote them, and returns an RpcCall whose delegate invokes the implementation later. Each
 * delegate goes through a private forwarding method and then Wrap, which awaits the
 * implementation's task and packages its result as a deferred response encoder. The only state is
 * the implementation passed to the constructor, shared by every decoded call.
 */
using System.Threading.Tasks;
using MessagePack;
using Torridor.Data.Serialization;
using SerializerFoundation;
using Torridor.Data.Localization;
using Torridor.Rpc;

namespace Torridor.Core.Generated;

internal sealed class GeneratedDirectoryProceduresDispatcher : IRpcDispatcher
{
	public GeneratedDirectoryProceduresDispatcher(IDirectoryProcedures impl)
	{
		this.impl = impl;
	}

	/// <summary>
	/// Target of every delegate that Decode builds.
	/// </summary>
	private IDirectoryProcedures impl;
	/// <summary>
	/// All arguments are read before returning because a ref parameter cannot be captured by a
	/// lambda; each delegate captures only the decoded locals, never the reader.
	/// </summary>
	public RpcCall? Decode(string methodName, ref ReadOnlySpanReadBuffer reader)
	{
		switch (methodName)
		{
			case "IDirectoryProcedures.GetTicket":
				// The second RpcCall argument is false for GetTicket, FindPerson and GetOpenError
				// and true for every other case; the third is null in every case. A changed case
				// must stay consistent with how RpcCall uses that flag.
				return new RpcCall(() => DirectoryProceduresDispatcher_GetTicket(), false, null);
			case "IDirectoryProcedures.FindPerson":
			{
				string email = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_FindPerson(email), false, null);
			}

			case "IDirectoryProcedures.CreateProject":
			{
				// Each Deserialize advances the reader, so the reads must follow the proxy's write
				// order exactly; reading color before shorthand, for example, would try to decode
				// the shorthand string as a uint.
				string name = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				string shorthand = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				uint color = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, uint>(ref reader, TorridorSerializer.Options);
				string[] plugins = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string[]>(ref reader, TorridorSerializer.Options);
				string[] memberEmails = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string[]>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_CreateProject(name, shorthand, color, plugins, memberEmails), true, null);
			}

			case "IDirectoryProcedures.UploadProject":
			{
				// The backup bytes are decoded into an array here, during Decode, not when the
				// delegate later runs.
				byte[] backup = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, byte[]>(ref reader, TorridorSerializer.Options);
				string fileName = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_UploadProject(backup, fileName), true, null);
			}

			case "IDirectoryProcedures.CreateUser":
			{
				string email = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				string displayName = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_CreateUser(email, displayName), true, null);
			}

			case "IDirectoryProcedures.RenameUser":
			{
				System.Guid userId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, System.Guid>(ref reader, TorridorSerializer.Options);
				string name = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_RenameUser(userId, name), true, null);
			}

			case "IDirectoryProcedures.ChangeEmail":
			{
				System.Guid userId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, System.Guid>(ref reader, TorridorSerializer.Options);
				string email = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_ChangeEmail(userId, email), true, null);
			}

			case "IDirectoryProcedures.ChangePassword":
			{
				string currentPassword = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				string newPassword = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_ChangePassword(currentPassword, newPassword), true, null);
			}

			case "IDirectoryProcedures.SendCode":
			{
				System.Guid userId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, System.Guid>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_SendCode(userId), true, null);
			}

			case "IDirectoryProcedures.GetOpenError":
			{
				System.Guid projectId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, System.Guid>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_GetOpenError(projectId), false, null);
			}

			case "IDirectoryProcedures.UpdatePlugins":
			{
				System.Guid projectId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, System.Guid>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_UpdatePlugins(projectId), true, null);
			}

			case "IDirectoryProcedures.InstallPlugins":
			{
				System.Guid projectId = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, System.Guid>(ref reader, TorridorSerializer.Options);
				string[] keys = MessagePackSerializer.Deserialize<ReadOnlySpanReadBuffer, string[]>(ref reader, TorridorSerializer.Options);
				return new RpcCall(() => DirectoryProceduresDispatcher_InstallPlugins(projectId, keys), true, null);
			}

		}
		// Reached for any name without a case; nothing is read from the buffer, and the caller
		// receives null instead of a call.
		return null;
	}

	/// <summary>
	/// Encoding is deferred: the result r is captured in a closure and only serialized when the
	/// caller invokes EncodeResponse with its metadata. If the implementation's task faults, the
	/// await rethrows, the returned task faults the same way, and no RpcDispatchResult is produced.
	/// ConfigureAwait(false) keeps the continuation from returning to a captured synchronization
	/// context.
	/// </summary>
	private static async Task<RpcDispatchResult> Wrap<T>(Task<T> t)
	{
		var r = await t.ConfigureAwait(false);
		// T is the implementation's declared result type, for example Text? for RenameUser, so the
		// response is encoded as exactly that type with TorridorSerializer.Options.
		return new RpcDispatchResult { EncodeResponse = metadata => RpcCodec.EncodeResponse<T>(ref metadata, r, TorridorSerializer.Options) };
	}
	/// <summary>
	/// Each forwarding method calls the implementation directly and passes the task to Wrap; an
	/// exception thrown before the implementation returns a task leaves the delegate instead of
	/// reaching Wrap.
	/// </summary>
	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_GetTicket()
	{
		return Wrap(impl.GetTicket());
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_FindPerson(string email)
	{
		return Wrap(impl.FindPerson(email));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_CreateProject(string name, string shorthand, uint color, string[] plugins, string[] memberEmails)
	{
		return Wrap(impl.CreateProject(name, shorthand, color, plugins, memberEmails));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_UploadProject(byte[] backup, string fileName)
	{
		return Wrap(impl.UploadProject(backup, fileName));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_CreateUser(string email, string displayName)
	{
		return Wrap(impl.CreateUser(email, displayName));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_RenameUser(System.Guid userId, string name)
	{
		return Wrap(impl.RenameUser(userId, name));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_ChangeEmail(System.Guid userId, string email)
	{
		return Wrap(impl.ChangeEmail(userId, email));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_ChangePassword(string currentPassword, string newPassword)
	{
		return Wrap(impl.ChangePassword(currentPassword, newPassword));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_SendCode(System.Guid userId)
	{
		return Wrap(impl.SendCode(userId));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_GetOpenError(System.Guid projectId)
	{
		return Wrap(impl.GetOpenError(projectId));
	}

	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_UpdatePlugins(System.Guid projectId)
	{
		return Wrap(impl.UpdatePlugins(projectId));
	}

	/// <summary>
	/// Mirrors the proxy's InstallPlugins: the project id and keys arrive in that order and are
	/// forwarded to the implementation unchanged.
	/// </summary>
	private Task<RpcDispatchResult> DirectoryProceduresDispatcher_InstallPlugins(System.Guid projectId, string[] keys)
	{
		return Wrap(impl.InstallPlugins(projectId, keys));
	}

}
