/*
 * Draws the app's root screen each GUI pass. Work that must happen once a frame (language, theme,
 * account data, start project, history, session sync, autosave) runs only on the frame's first
 * pass. Drawing then happens in one of two ways. While a theme transition is capturing, the whole
 * UI is drawn into a temporary render target and that image is presented. Otherwise it is drawn
 * straight to the screen, with any running reveal on top. `Draw` sets up a pannable, zoomable
 * canvas and picks exactly one main screen. The two static fields keep their state across frames
 * and passes.
 */
using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Host;
using System.Numerics;

namespace Torridor.Client.AppLifetime.Ui;

internal static class AppRoot
{
    private static readonly ProjectsOverview ProjectsOverview = new();
    private static readonly ThemeTransition ThemeTransition = new();

    public static void OnGui(Gui gui, AppScope appScope)
    {
        using var evented = Systrace.BeginEvent("AppRoot.OnGui");

        var scopedGui = ScopedGui.Current;
        // Set on every call, so a change to the scope's multiplier takes effect on the next pass.
        Motion.Speed = appScope.AnimationSpeedMultiplier;

        // `OnGui` can run more than once per frame, and this guard keeps side effects like
        // autosave and history recording from repeating.
        if (gui.State.IsFirstPassThisFrame())
        {
            appScope.ApplyLanguage();

            // Only a change is animated. The first theme is applied without one.
            if (!ThemeTransition.Capturing && appScope.ThemeIsDue())
            {
                if (appScope.HasTheme)
                {
                    ThemeTransition.BeginCapture(gui, appScope.PixelsPerUnit);
                    // The theme is applied only after this frame ends, so the captured frame still
                    // shows the old theme; the reveal then starts from that image.
                    GuiRoot.ManagedGui.RunAfterFrame(() =>
                    {
                        appScope.ApplyTheme();
                        ThemeTransition.BeginReveal();
                    });
                }
                else
                    appScope.ApplyTheme();
            }

            appScope.UpdateMeta();
            appScope.OpenStartProject();
            // History is recorded once per frame, stamped with the GUI's elapsed time.
            appScope.History.Record(appScope, gui.Time.Elapsed);
            appScope.Meta?.Sync.Session.UpdateFromBase();

            // Without account data there is no autosaver, so nothing is saved.
            if (appScope.Meta?.Autosaver is { } autosaver)
            {
                autosaver.SaveOnFocusChange(gui);
                autosaver.Update();
            }
        }

        if (ThemeTransition.Capturing)
        {
            // One pass into a texture, that texture to the screen.
            var target = gui.GetTempRenderTarget();
            using (target.Enter())
                Draw(gui, appScope, scopedGui);
            ThemeTransition.PresentCapture(gui, target);
        }
        else
        {
            Draw(gui, appScope, scopedGui);
            ThemeTransition.DrawReveal(gui);
        }

        // Runs after drawing on every pass, not only the first, closing the session's read pass
        // and the scope's pass state.
        appScope.Meta?.Sync.Session.EndReadPass();
        scopedGui.ResetPass();
    }

    private static void Draw(Gui gui, AppScope appScope, ScopedGui scopedGui)
    {
        var shortcuts = appScope.Shortcuts;
        shortcuts.BeginPass();
        gui.DrawBackgroundRect(in Colors.Surface);
        gui.SetTextColor(in Colors.Text);
        gui.SetTextSize(13f);
        gui.SetTextFont(Fonts.FontRegular);

        using var canvasScope = gui.Node(Size.Expand()).Enter();
        var canvasNode = gui.CurrentNode;

        using (Systrace.BeginEvent("ApplyDebugCanvas"))
            ApplyDebugCanvas(gui, appScope, shortcuts, canvasNode);

        // The snapshot includes the canvas input handled above but nothing drawn after it.
        gui.State.BaseState = gui.State.GetState();

        // Over everything, in the scope's own layers.
        scopedGui.ContextMenu.Draw(gui);
        scopedGui.Overlays.Draw(gui);

        // When a project's scope is current, the app's own overlays are drawn too, inside the
        // "app" data scope.
        if (scopedGui != GuiRoot.AppScopedGui)
        {
            using var testApp = gui.EnterDataScope("app");
            GuiRoot.AppScopedGui.Overlays.Draw(gui);
        }

        using (gui.Node(Size.Expand()).Enter())
        {
            // The checks are in precedence order: handed-off link, then login with no token, then
            // the update screen, then the projects overview, then the project itself.
            if (appScope.LinkHandedOff)
                DesktopAppLinks.DrawHandedOff(gui, appScope);
            else if (appScope.Directory.Token == null)
            {
                using (Systrace.BeginEvent("LoginScreen.Draw"))
                    LoginScreen.Draw(gui, appScope);
            }
            else if (appScope.Directory.IncompatibleServerVersion is { } serverVersion
                && appScope.Updater is { } updater)
                UpdateScreen.Draw(gui, appScope, updater, serverVersion);
            else if (appScope.Project is not { } projectScope || appScope.ShowProjectsOverview)
            {
                using (Systrace.BeginEvent("ProjectsOverview.Draw"))
                    ProjectsOverview.Draw(gui, appScope);
            }
            else
                GuiRoot.OnGui(gui, projectScope);
        }

        // Over the project, over the projects list, over everything the account shows.
        Notifications.Draw(gui, appScope);
        scopedGui.Alerts.DrawAlerts(gui);

        // The grid is drawn last, on top of the whole canvas.
        using (Systrace.BeginEvent("DrawCanvasGrid"))
            RootCanvas.DrawLogarithmicCanvasGrid(gui, canvasNode.Rect, Vector2.Zero, 5);
    }

    private static void ApplyDebugCanvas(Gui gui, AppScope appScope, ShortcutBindings shortcuts, LayoutNode canvasNode)
    {
        ref var currCanvasTransform = ref RootCanvas.CreateCanvasTransform(gui, canvasNode.Rect);

        var interactable = canvasNode
            .GetInteractable("canvas")
            .IgnorePropagation()
            .PassThroughPropagation();

        // Ctrl+scroll changes the stored UI scale as a percentage. For example, a multiplier of
        // 1.0 and a scroll of 1 gives 1.1, stored as 110; the range is clamped to 0.1–10.
        if (gui.Input.OnKeyHold(Key.LeftControl) && interactable.OnScrollY(out var zBy))
        {
            // The app zoom is the affected setting outright, not a second zoom of its own.
            var zoom = (int)MathF.Round(Math.Clamp(appScope.UiScaleMultiplier + zBy * 0.1f, 0.1f, 10f) * 100);
            ClientData.SetSetting(AppScope.UiScaleSetting, new UiScale(zoom));
        }

        if (gui.Input.OnKeyHold(Key.LeftShift) && interactable.OnScrollY(out var by))
        {
            // A scroll amount clamped to ±1 gives a factor between 0.8 and 1.2, applied about the
            // mouse position.
            var zoomFactor = 1f + Math.Clamp(by, -1, 1) * 0.2f;
            currCanvasTransform.Zoom(zoomFactor, gui.Input.MousePosition, canvasNode.Rect);
        }

        var dragArgs = default(DragArgs);
        // Shift with a left drag pans the canvas; Shift with a right drag, handled below, tilts
        // it.
        if (gui.Input.OnKeyHold(Key.LeftShift) && interactable.OnDrag(ref dragArgs))
            currCanvasTransform.Pan(dragArgs.DragDelta);

        if (shortcuts.IsInvoked(gui, ShortcutActions.ResetZoom))
        {
            // Clearing the setting to null and resetting the transform undoes both kinds of zoom
            // at once.
            ClientData.SetSetting<UiScale>(AppScope.UiScaleSetting, null);
            currCanvasTransform.Reset();
        }

        var dragArgs2 = default(DragArgs);
        if (gui.Input.OnKeyHold(Key.LeftShift) && interactable.OnDrag(ref dragArgs2, MouseButtons.Right))
            currCanvasTransform.Tilt(dragArgs2.DragDelta);

        // The clip rectangle and transform set here apply to everything `Draw` renders afterwards,
        // including the main screen.
        gui.SetClipRect(canvasNode.Rect, false);
        gui.SetTransform(currCanvasTransform.Current);
    }
}
