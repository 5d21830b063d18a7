/*
 * Draws one project's window on every GUI pass and sets up the shared GUI wrappers once at
 * startup. InitializeGui must run first: it stores the managed GUI and the app-wide scoped GUI on
 * the current ClientInstance, and the two static properties and AfterFrame read them from there.
 * OnGui does the project's per-frame upkeep on the first pass only. It then draws the full chrome,
 * the chrome alone while the project is still loading, or a loading or error page from
 * DrawLoading, whose server answers arrive through pickers on later frames.
 */
using RalnoNia;

using Torridor.Client.PluginLifetime.Commands;
using Torridor.Client.Shared.Commands;
using Torridor.Diagnostics;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime.Ui;

internal static class GuiRoot
{
    /// <summary>
    /// Both properties read what InitializeGui stored on the current ClientInstance, so they only
    /// hold values after it has run.
    /// </summary>
    public static ManagedGui ManagedGui => ClientInstance.Current.ManagedGui;
    public static ScopedGui AppScopedGui => ClientInstance.Current.AppScopedGui;

    public static void InitializeGui(RalnoNia.Gui gui)
    {
        ClientInstance instance = ClientInstance.Current;
        instance.ManagedGui = new ManagedGui(gui);
        instance.AppScopedGui = new ScopedGui(instance.ManagedGui);
        // The app-wide scope also becomes the instance's current ScopedGui, so ScopedGui starts
        // out as the app scope.
        instance.ScopedGui = instance.AppScopedGui;
        gui.Config.DefaultFont = Fonts.FontRegular;
    }

    /// <summary>
    /// Runs the managed GUI's queued after-frame callbacks and passes their bool result back
    /// unchanged.
    /// </summary>
    public static bool AfterFrame() => ManagedGui.AfterFrameCallbacks();

    public static void OnGui(RalnoNia.Gui gui, ProjectScope projectScope)
    {
        using (Systrace.BeginEvent("OnGui"))
        {
            // PluginScope can still be null before loading (the else-if below checks for that), so
            // the project's own context is entered until the project is loaded.
            using ((projectScope.IsLoaded ? projectScope.PluginScope.Context : projectScope.Context).Enter())
            {
                // A frame may be drawn in several passes; this upkeep runs once per frame, so
                // loading, frame stats, session refresh and autosave are not repeated on each
                // pass.
                if (gui.State.IsFirstPassThisFrame())
                {
                    ProjectLoader.Update(projectScope);
                    projectScope.FrameStats.BeginFrame();
                    projectScope.Session.BeginFrame();
                    projectScope.Session.UpdateFromBase();
                    if (projectScope.IsLoaded)
                    {
                        projectScope.Autosaver.SaveOnFocusChange(gui);
                        projectScope.Autosaver.Update();
                    }
                }

                // The data scope is keyed by the project id's hash, so scoped objects such as
                // OpenFailure are kept apart for each project.
                using (gui.Node(RalnoNia.Size.Expand()).FlowDir(RalnoNia.Axis.Y).Enter())
                using (gui.EnterDataScope(projectScope.ProjectId.GetHashCode()))
                {
                    if (projectScope.IsLoaded)
                    {
                        // Only the first pass of each frame has the object store process the frame's
                        // dirty objects.
                        if (gui.State.IsFirstPassThisFrame())
                        {
                            projectScope.ClientObjStore.BeforeFirstPassOfFrame();
                        }

                        projectScope.PluginScope.Popups.Draw(gui);
                        MainChrome.Draw(gui, projectScope);
                        HandleShortcuts(gui, projectScope);
                        projectScope.PluginScope.CommandPalette.Handle(gui);
                    }
                    else if (projectScope.PluginScope != null && projectScope.LoadError == null &&
                             projectScope.Sync.BuildError == null &&
                             projectScope.Sync.State != ConnectionState.Failed)
                    {
                        // The plugins are there but the project is not loaded yet; the chrome is drawn
                        // so it can still be left for another project.
                        MainChrome.Draw(gui, projectScope);
                    }
                    else
                    {
                        // Reached when loading failed, a build error exists, the connection failed
                        // or there are no plugins yet; only a top bar and the loading or error
                        // page are drawn.
                        using (gui.Node(Size.Expand()).Enter())
                        {
                            MainChrome.DrawLoadingTopBar(gui, projectScope);
                            DrawLoading(gui, projectScope);
                        }
                    }
                }
                // These two run on every pass, not only the first, after the whole tree is drawn.
                projectScope.Session.EndReadPass();
                projectScope.Sync.LiveQueries.Sweep();
            }
        }
    }

    private static void DrawLoading(RalnoNia.Gui gui, ProjectScope projectScope)
    {
        ProjectSync sync = projectScope.Sync;
        // The OpenFailure object is kept by the current scoped GUI, so its fields carry over from
        // frame to frame.
        OpenFailure open = ScopedGui.Current.GetObj<OpenFailure>(out _);
        Picker<string> openError = gui.GetPicker<string>();
        Picker<string> updateError = gui.GetPicker<string>();
        // An answer that arrived since the last frame is copied in before the method decides which
        // problem to show.
        if (openError.TryGetPicked(out string? reason))
        {
            open.Reason = reason;
        }
        if (updateError.TryGetPicked(out string? updateProblem))
        {
            open.UpdateError = updateProblem;
        }

        // Why the server refused to open the project. Asked once per failed connect, while neither
        // request is still pending.
        if (open.CheckedAt != sync.FailedConnects && !openError.IsOpen() && !updateError.IsOpen())
        {
            open.CheckedAt = sync.FailedConnects;
            openError.Open(projectScope.Directory.GetOpenError(projectScope.ProjectId));
        }
        // An update error counts only while the build is the one it was asked at: with
        // UpdatedAtBuild 3 and Build 3 it is shown, and once Build becomes 4 it is ignored and the
        // other sources are tried.
        string? problem = open.UpdatedAtBuild == sync.Build ? open.UpdateError : null;
        if (problem == null)
        {
            // When connected, a load error comes before a build error; when not connected, the
            // server's refusal reason is used.
            problem = projectScope.RpcEndpoint.IsConnected ? (projectScope.LoadError ?? sync.BuildError) : open.Reason;
        }
        if (sync.State == ConnectionState.Failed && problem == null)
        {
            problem = sync.Problem;
        }
        if (problem != null)
        {
            using (MessagePage.Enter(gui, "project-does-not-open", UiText.ProjectDoesNotOpen, problem, 560))
            using (gui.Node().FlowX().Gap(8).Enter())
            {
                // The button shows as loading while the update request is still pending.
                if (gui.Button(UiText.UpdatePluginsFromDisk, primary: true, loading: updateError.IsOpen()))
                {
                    open.UpdatedAtBuild = sync.Build;
                    updateError.Open(projectScope.Directory.UpdatePlugins(projectScope.ProjectId));
                }
                if (sync.State == ConnectionState.Failed)
                {
                    if (gui.Button(UiText.Retry))
                    {
                        sync.Retry();
                    }
                }
                if (gui.Button(UiText.ShowAllProjects))
                {
                    projectScope.AppScope.ShowAllProjects();
                }
            }
            // Returning here keeps the loading text from being drawn under the error page.
            return;
        }

        using (gui.Node(Size.Expand()).ContentAlign(0.5f, 0.5f).Enter())
        using (gui.Node().MaxWidth(560f).Gap(12).Enter())
        {
            gui.DrawText(projectScope.RpcEndpoint.IsConnected ? UiText.LoadingProject : UiText.ConnectingDots);
            // A connect problem is shown under the loading text while the connection is still
            // being tried.
            if (sync.Problem is { } connectProblem)
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextHint);
                gui.SetWordWrap(RalnoNia.WordWrap.Word);
                gui.DrawText(connectProblem);
                if (gui.Button(UiText.ShowAllProjects))
                {
                    projectScope.AppScope.ShowAllProjects();
                }
            }
        }
    }

    private static void HandleShortcuts(RalnoNia.Gui gui, ProjectScope projectScope)
    {
        using (Systrace.BeginEvent("HandleShortcuts"))
        {
            CommandRegistry registry = projectScope.PluginScope.CommandRegistry;
            // Every command shortcut invoked in this pass runs, so one pass can run several
            // commands.
            foreach (ShortcutAction action in registry.ShortcutActions)
            {
                if (action.IsCommand && projectScope.AppScope.Shortcuts.IsInvoked(gui, action))
                {
                    registry.Run(action.Id);
                }
            }
        }
    }

    // Why opening this project's server was refused, and what updating the plugins answered.
    // Kept per project.
    private sealed class OpenFailure
    {
        /// <summary>
        /// The value of sync.FailedConnects when the refusal reason was last requested; it starts
        /// at 0, so nothing is requested until the first failed connect.
        /// </summary>
        public int CheckedAt;
        public string? Reason;
        /// <summary>
        /// The sync.Build value at which the plugin update was requested; it ties UpdateError to
        /// that build.
        /// </summary>
        public int UpdatedAtBuild;
        public string? UpdateError;
    }
}
