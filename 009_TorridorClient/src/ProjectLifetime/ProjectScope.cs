using Torridor.Client.AppLifetime;
using Torridor.Client.ConnectionLifetime;
using Torridor.Client.PluginLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Rpc;
using Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime;

/// A project the client has open: its synchronization, editing layout, plugin folder checkout and the
/// services of its loaded plugins.
internal class ProjectScope
{
	public required Guid ProjectId;

	public required AppScope AppScope;

	public ScopeSynchronizationContext? Context;

	public bool IsLoaded;

	public string? LoadError;

	public ModelDraft? ModelDraft;

	/// A link requested to open after the project loads. See [OpenLink].
	public string? StartLink;

	/// The dock the editing layout renders.
	public Ui.Workspace? Workspace;

	/// The resizable sidebar around the dock.
	public Ui.Sidebar? Sidebar;

	/// The project's synchronization.
	public ProjectSync? Sync;

	public FileDownloads? Files;

	public LayoutManager? LayoutManager;

	public SettingsManager? SettingsManager;

	public LocalProjectStore? Local;

	public ProjectPluginFolder? PluginFolder;

	public PluginScope? PluginScope;

	public Autosaver? Autosaver;

	public ManagedGui? ManagedGui;

	public IDirectoryProcedures? Directory => AppScope.Meta.Sync.DirectoryProcedures;

	public NotificationList Notifications => AppScope.Notifications;

	/// The focused tab's URI while it is a shared plugin panel, or "" when there is none.
	public string SharedFocusedLink()
	{
		// Before load, Workspace and PluginScope may be null, so IsLoaded is checked before either
		// is touched.
		if (!IsLoaded || Workspace!.Focused.CurrentLocation()?.Uri is not { } uri)
			return "";
		return PanelUri.IsShared(PluginScope!.PanelRoutes, uri) ? uri : "";
	}

	/// Opens a link here: immediately once the project has loaded, otherwise as the auto-open that follows it.
	public void OpenLink(string? link)
	{
		if (link is null)
			return;
		// Before load there is no workspace yet, so the link is kept and a second call replaces
		// the first.
		if (IsLoaded)
			Workspace!.Open(link, OpenMode.InPlace);
		else
			StartLink = link;
	}

	public PanelInstances? Panels
	{
		get
		{
			// Null until the project has loaded, even when PluginScope is already set.
			if (!IsLoaded)
				return null;
			return PluginScope!.Panels;
		}
	}

	/// The last build these services were synchronized to.
	public int LoadedBuild = -1;

	public readonly FrameStats FrameStats = new();

	/// Whether the client has work that would be lost by closing the project: an edit awaiting upload,
	/// or unsaved plugin source.
	public bool HasUnsavedWork() => Sync!.HasUnsavedChanges() || ModelDraft!.IsDirty;

	/// <summary>
	/// These pass-throughs throw until Sync is assigned.
	/// </summary>
	public IServerProcedures ServerProcedures => Sync!.ServerProcedures;

	public RpcEndpoint RpcEndpoint => Sync!.RpcEndpoint;

	public ClientObjStore ClientObjStore => Sync!.ClientObjStore;

	public DbSession Session => Sync!.Session;

	/// The project's active plugin key.
	public string ActiveModelKey => Sync!.ActiveModelKey;

	public Guid UserId => Sync!.UserId;
}

internal sealed class SyncSpec
{
	public required Guid ProjectId;

	/// The open queries the client synchronizes to.
	public required Query[] Queries;

	/// The built-in model assemblies.
	public ModelAssembly[]? BuiltIns;
}
