using System;
using Path = System.IO.Path;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.PluginLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Entities = Torridor.DirectoryModel.Entities;
using Torridor.Data;
using Torridor.Data.Querying;
using Torridor.Diagnostics;
using Torridor.Ui.Host;
using UiHost = Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime;

/// Opens and closes a project: the <see cref="ProjectSync">data store</see>, the load pipeline and
/// the chrome. The <see cref="PluginScope"/> and everything below it live apart, in the <c>PluginLifetime</c>
/// component — they can be unloaded and loaded again while the project stays open.
///
/// The load runs once the open <i>settles</i>: until then the app chrome shows a connecting throbber.
/// It ends with <see cref="ProjectScope.IsLoaded"/>. It runs from <see cref="Update"/> through the
/// <see cref="LoadAfterFrame"/> step, so the load waits for the next frame.
internal static class ProjectLoader
{
     /// <summary>What every open project needs: the model's object layouts and the users,
     /// plus the settings objects that are mine or shared.</summary>
    private static readonly Query[] Queries =
        [Query.OfType(BaseModel.Entities.ObjectLayout.TypId),
         Query.OfType(BaseModel.Entities.User.TypId),
         SettingsManager.MineOrShared
        ];

    /// <summary>
    /// Opens a project over the sync. The connect and load are lazy — driven by the <see cref="Update"/>
    /// pump once the data arrives.
    /// </summary>
    public static ProjectScope Start(AppScope appScope, Guid projectId)
    {
        using var _ = Systrace.BeginEvent("StartProject");

        // The context is created before everything else, because the sync, the file downloads and
        // the services all post to it.
        var projectScope = new ProjectScope { ProjectId = projectId, AppScope = appScope };
        projectScope.Context = new UiHost.ScopeSynchronizationContext(appScope.MainThread);
        projectScope.ManagedGui = GuiRoot.ManagedGui;
        projectScope.ModelDraft = new ModelDraft(projectScope);
        projectScope.LayoutManager = new LayoutManager(projectScope);
        projectScope.Local = new LocalProjectStore(projectScope, appScope.DeviceStore);
        // With no local folder, PluginFolder stays null.
        projectScope.PluginFolder = appScope.LocalFolder is { } local ? new ProjectPluginFolder(projectScope, local) : null;
        MainChrome.Initialize(projectScope);

        projectScope.Sync = ProjectSync.Open(projectScope.Context, appScope.Server, new SyncSpec
        {
            ProjectId = projectId,
            Queries = Queries
        },
            appScope.BlobCache, appScope.LastOpenKey(projectId), appScope.MessageLog.For(appScope.FindProject(projectId)?.Name ?? projectId.ToString()));
        projectScope.Autosaver = new Autosaver(projectScope.Sync, appScope.Notifications);
        projectScope.SettingsManager = new SettingsManager(projectScope.Sync, SettingsManager.MineOrShared);
        projectScope.Files = new FileDownloads(appScope.BlobCache, projectScope.Sync.ServerProcedures, appScope.Directory, projectScope.Context);
        ClientData.Install(new ClientHostServices(projectScope,
        new ImageService(projectScope.Files, projectScope.Context),
        // Blob bytes held in memory, up to 256 MB before the least recently used are dropped.
        new BlobService(projectScope.Files, projectScope.Context, 256L << 20)));

        return projectScope;
    }

     /// <summary>
     /// Reacts to a change in the project's data: loads the plugins once the open has settled,
     /// or reverts to the chrome's connecting state (<see cref="ProjectScope.IsLoaded"/> back to <c>false</c>)
     /// if the data store's build changed after a settled load, and awaits the new build.
     /// </summary>
    public static void Update(ProjectScope projectScope)
    {
        var sync = projectScope.Sync;
        // Nothing to do when this build is loaded and has no error. A build error keeps the method
        // running even with an unchanged build, so a settled view gets closed.
        if (projectScope.LoadedBuild == sync.Build && sync.BuildError == null) return;

        if (projectScope.LoadedBuild != sync.Build)
            projectScope.LoadError = null;              // a new build: a load error may be transient — try again
        // Close the settled view; the throbber shows until the new build is loaded.
        if (projectScope.IsLoaded)
        {
            CaptureLivePanels(projectScope);
            projectScope.IsLoaded = false;
            // This ends the plugin scope's context but leaves the scope itself alone. The next
            // Load disposes it when it swaps in the new one.
            projectScope.PluginScope.Context.End();      // a project-scoped task still running must not outlive the model that spawned it
        }
        // Reload as soon as the open has settled.
        if (sync.State == ConnectionState.Open && sync.BuildError == null)
            LoadAfterFrame(projectScope);
     }

     /// <summary>Unloads and reloads the plugins without reconnecting the project. A stale build number is set
     /// so that <see cref="Update"/> sees a build change and runs the load again.</summary>
    public static void Reload(ProjectScope projectScope)
    {
        // Any value that no real build can take makes the equality check in Update fail, so the
        // load runs again even when the sync's build is unchanged.
        projectScope.LoadedBuild = -1;
        Update(projectScope);
    }

     /// <summary>Runs the load on the next frame.</summary>
    private static void LoadAfterFrame(ProjectScope projectScope)
        => GuiRoot.ManagedGui.RunAfterFrame(() => Load(projectScope));

     /// <summary>Closes the project: captures the panels, saves the UI state, disposes the sync and the plugin scope
     /// and switches back to the app's GUI.</summary>
    public static void Close(ProjectScope projectScope)
    {
        CaptureLivePanels(projectScope);
        // The state is saved while the panels, sync and plugin scope still exist.
        UiStateFile.Save(projectScope);          // before anything goes away
        projectScope.IsLoaded = false;
        // The project's context ends before the sync is disposed, so no queued work runs against a
        // closed sync.
        projectScope.Context.End();
        projectScope.Sync.Dispose();
        projectScope.PluginScope?.Dispose();
        // Close leaves LoadedBuild unchanged. The scope is not meant to be reopened through
        // Update.
        ScopedGui.Current = GuiRoot.AppScopedGui;  // back to the app host
    }

     /// <summary>Captures the open panels' last state before they go, so a close or a reload can restore it.</summary>
    private static void CaptureLivePanels(ProjectScope projectScope)
    {
        // Panels are only present after a UI has been initialized. Before the first load there is
        // nothing to capture.
        if (projectScope.Panels is not { } panels) return;
        foreach (TabPanel panel in projectScope.Workspace.TabPanels()) panel.CaptureFrom(panels);
        projectScope.Sidebar.CaptureFrom(panels);
    }

     /// <summary>
     /// Loads the project: builds the plugin scope, applies the model, swaps in the new plugins and initializes their UI.
     /// A failure is isolated — it is logged and kept as the load error, and the project stays open without plugins
     /// rather than the error escaping into the message pump. Afterwards a pending start link is opened.
     /// </summary>
    private static void Load(ProjectScope projectScope)
    {
        var sync = projectScope.Sync;
        // Checked again because state may change between the request and the frame. A second
        // queued load for the same build returns here without work.
        if (projectScope.LoadedBuild == sync.Build || sync.State != ConnectionState.Open) return;

        using var _ = Systrace.BeginEvent("LoadProject");
        PluginScope? pluginScope = null;
        try
        {
            // Built apart from the live scope, so the old plugins keep serving until the model is
            // applied.
            pluginScope = new PluginScope(projectScope, sync.Plugins!.Value);
            using (var a = Systrace.BeginEvent("ApplyModel")) sync.ApplyModel(sync.Model!.Value, pluginScope.PluginHost.Resolver);
             // Swap the plugins, then the UI.
            projectScope.PluginScope?.Dispose();
            projectScope.PluginScope = pluginScope;
            // The GUI is switched only after the old scope is disposed and the new one is in
            // place, so it never points at a disposed scope.
            ScopedGui.Current = pluginScope.ScopedGui;
            using (var a = Systrace.BeginEvent(nameof(PluginScope.InitializeUi))) pluginScope.InitializeUi(projectScope);
            projectScope.IsLoaded = true;
            projectScope.AppScope.Directory.LastProject = projectScope.ProjectId;    // remembered for the next launch
        }
        catch (Exception exception)
        {
            // Contain the failure: a half-built plugin scope that was not swapped in is discarded.
            Logging.LogException(exception);
            projectScope.LoadError = exception.Message;
            // If the failure came after the swap, the new scope is already the project's and is
            // left in place. Only a scope that never replaced the old one is disposed here.
            if (!ReferenceEquals(pluginScope, projectScope.PluginScope)) pluginScope?.Dispose();
        }
        finally
        {
            // Set in finally, so a failed load also counts as done for this build and Update won't
            // retry it on every change. A later build clears LoadError and tries again.
            projectScope.LoadedBuild = sync.Build;
        }

         // Run a pending start link now the project is loaded.
        string? startLink = projectScope.StartLink;
        projectScope.StartLink = null;
        // The start link is cleared before it is opened, so it runs only once. This also happens
        // after a failed load.
        projectScope.OpenLink(startLink);
    }
}
