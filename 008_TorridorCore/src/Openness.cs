/*
 * Defines the MessagePack wire shapes for opening a project: a request with live queries, held
 * GUIDs, a commit position and ids, and a result that adds user ids and model and plugin bytes.
 */
using MessagePack;

namespace Torridor.Core;

[MessagePackObject]
public partial struct OpenRequest
{
	public OpenRequest()
	{
	}

	/// <summary>
	/// Integer keys fix the wire layout, so renumbering them breaks peers.
	/// </summary>
	[Key(0)]
	public LiveQuery[] Queries = [];

	[Key(1)]
	public System.Guid[] HeldObjs = [];

	[Key(2)]
	public Data.DatabaseLayer.CommitId Position;

	[Key(3)]
	public string ModelId = string.Empty;

	[Key(4)]
	public string PluginsId = string.Empty;
}

[MessagePackObject]
public partial struct OpenProjectResult
{
	public OpenProjectResult()
	{
	}

	[Key(0)]
	public System.Guid UserId;

	[Key(1)]
	public System.Guid ServiceUserId;

	[Key(2)]
	public string ModelId = string.Empty;

	[Key(3)]
	public byte[] Model = [];

	[Key(4)]
	public string PluginsId = string.Empty;

	[Key(5)]
	public byte[] Plugins = [];

	[Key(6)]
	public Data.DatabaseLayer.CommitId Position;

	[Key(7)]
	public LiveQueryResult[] Queries = [];
}
