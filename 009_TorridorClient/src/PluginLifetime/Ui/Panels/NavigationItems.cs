using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui.ObjectViews;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>Shared semantics of the navigation tree.</summary>
internal static class NavigationItems
{
	/// <summary>How long <see cref="Loaded"/> waits for the listed objects before giving up.</summary>
	static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(10);

	/// <summary>A normal node without a URI.</summary>
	public static bool IsFolder(DbSession session, Guid objId)
	{
		var item = session.LookupObj<RootEntity>(objId);
		// Loading, tombstoned and other non-normal nodes never count as folders, even without a
		// URI.
		if (item.Presence != ObjPresence.Normal)
			return false;

		return string.IsNullOrEmpty(session.GetStringFldValue(objId, NavigationItem.Fields.Uri));
	}

	/// <summary>A position after the last of the <paramref name="siblings"/>, so it goes to the end.</summary>
	public static string? PositionAfter(DbSession session, Guid[] siblings)
	{
		// Positions are compared ordinally, and empty ones are skipped; if no sibling has a
		// position, the result lies after null, that is, at the open end.
		string? last = siblings.Select(id => session.GetStringFldValue(id, NavigationItem.Fields.Position)).
			Where(position => !string.IsNullOrEmpty(position)).Max(StringComparer.Ordinal);

		return TreePositions.Between(last, null);
	}

	/// <summary>
	///   Waits until none of the listed objects is still loading; <see langword="false"/> if that takes longer than
	///   <see cref="LoadTimeout"/>.
	/// </summary>
	public static async Task<bool> Loaded(ProjectScope projectScope, DbSession session,
		Func<Guid[]> ids)
	{
		// The deadline is checked only between frames, so the real wait can run one frame past the
		// ten seconds.
		DateTime until = DateTime.UtcNow + LoadTimeout;

		// The ids are asked for again each round, so nodes that are added or removed while waiting
		// are taken into account.
		while (ids().Any(id => session.LookupObj<RootEntity>(id).Presence == ObjPresence.Loading))
		{
			if (DateTime.UtcNow > until)
				return false;

			// Waiting on the next frame gives the session a chance to finish loading without a
			// busy loop.
			TaskCompletionSource frame = new();
			projectScope.ManagedGui.RunAfterFrame(() => frame.TrySetResult());
			await frame.Task;
		}

		return true;
	}
}

/// <summary>Reads each node's target off the in-memory graph.</summary>
internal sealed class NavigationTreeAccess : ITreeAccess
{
	public TreeEntryKind Kind(DbSession session, Guid objId)
	{
		Guid? target = session.GetSingleAsoValue(objId, NavigationItem.Fields.Object);
		// A link whose target is a tombstone is marked as a soft cycle instead of a folder or
		// leaf.
		if (target is { } reference && session.LookupObj<RootEntity>(reference).Presence == ObjPresence.Tombstone)
			return TreeEntryKind.SoftCycle;

		return NavigationItems.IsFolder(session, objId) ? TreeEntryKind.Folder : TreeEntryKind.Leaf;
	}
}
