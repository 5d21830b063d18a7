/*
 * Draws and drives the app's root canvas and the window's own chrome. The canvas keeps one shared
 * CanvasTransform: Zoom, Pan, Tilt and Reset change its TargetView, and CreateCanvasTransform
 * rebuilds a perspective camera from that view each frame and eases the Current matrix toward it,
 * snapping when the viewport changes. DrawLogarithmicCanvasGrid reads the transform already set on
 * the gui to size its lines in screen terms. The rest draws the saved-account list, a theme-change
 * snapshot that a growing circle uncovers over several frames, the title bar with caption buttons
 * whose hit targets go to the window chrome, and an update screen that starts the updater once and
 * offers a retry on error.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using RalnoNia;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime.Ui;

internal static class RootCanvas
{
    // The app has one root canvas, so its pan, zoom and tilt live here from frame to frame.
    private static CanvasTransform _canvasTransform;

    /// <summary>
    /// The root canvas's transform, eased one step toward its target for this frame's
    /// <paramref name="viewport"/>; callers change the target through the returned reference.
    /// </summary>
    public static ref CanvasTransform CreateCanvasTransform(Gui gui, PgRect viewport)
    {
        // Returns a reference to the static field, so the caller's Zoom, Pan and Tilt calls change
        // the shared state rather than a copy of the struct.
        ref var transform = ref _canvasTransform;
        // First use seeds the default view and the easing speed; a default struct would otherwise
        // have ZoomFactor 0.
        if (!transform.IsInitialized)
        {
            transform.IsInitialized = true;
            transform.TargetView = CanvasView.Default;
            transform.SmoothSpeed = 30f;
        }
        // Rebuilds Target from TargetView and moves Current one eased step, so the returned
        // transform is ready to draw with.
        transform.Update(gui, viewport);
        return ref transform;
    }

    // The grid is not a fixed model-space pattern. A fractal screen grid keeps line density roughly
    // constant while zooming.
    public static void DrawLogarithmicCanvasGrid(Gui gui, PgRect rect, Vector2 origin, float spacing = 5)
    {
        using var scope = gui.EnterStateScope();
        gui.SetZIndex(ZIndexes.DebugOverlay);

        // srcInner is the drawn rect mapped back into model space, the area the lines must cover.
        var inverse = gui.State.Transform.TransformInverse;
        var srcInner = PgRect.Transform(rect, inverse);

        // currentZoom is the model-space length of one screen unit at the rect's center, floored
        // at 1e-6 so the divisions below never hit zero.
        var currentZoom = Math.Max(
            Vector2.Distance(PgMath.TransformPoint(rect.Center, inverse),
                PgMath.TransformPoint(rect.Center + Vector2.UnitX, inverse)),
            1e-6f);

        // Grid levels are powers of spacing; the index range holds levels whose screen step lands
        // roughly between 7 and 360 units, padded by one each side. With spacing 5 and currentZoom
        // 0.1, log5(0.7) floors to -1 and log5(36) ceils to 3, giving -2..4 before clamping.
        var logBase = MathF.Log(spacing);
        var minIndex = (int)MathF.Floor(MathF.Log(7 * currentZoom) / logBase) - 1;
        var maxIndex = (int)MathF.Ceiling(MathF.Log(360 * currentZoom) / logBase) + 1;
        var min = 0;

        // Clamping both ends against zero leaves at most index 0, a step of one model unit, and no
        // level at all when the computed range lies wholly above or below zero.
        minIndex = Math.Max(minIndex, min);
        maxIndex = Math.Min(maxIndex, 0);
        for (var i = minIndex; i <= maxIndex; i++)
        {
            var gridStepModel = MathF.Pow(spacing, i);
            var gridStepScreen = gridStepModel / currentZoom;
            // Levels fade in as their screen step grows from 7 to 34 units and fade out from 180
            // to 360; at one model unit and currentZoom 0.1 the step is 10 screen units, so the
            // level is faint.
            var fade = PgMath.Smoothstep(7, 34, gridStepScreen) * (1 - PgMath.Smoothstep(180, 360, gridStepScreen));
            if (fade <= 0.01f) continue;
            var lineColor = new PgColor(Colors.CanvasGrid, 0.055f * fade);

            // Index ranges reach one past each edge so partly visible lines are still drawn, and
            // are counted from origin so lines stay anchored to it while panning.
            var xMin = (int)MathF.Floor((srcInner.Left - origin.X) / gridStepModel) - 1;
            var xMax = (int)MathF.Ceiling((srcInner.Right - origin.X) / gridStepModel) + 1;

            var yMin = (int)MathF.Floor((srcInner.Top - origin.Y) / gridStepModel) - 1;
            var yMax = (int)MathF.Ceiling((srcInner.Bottom - origin.Y) / gridStepModel) + 1;

            var nx = xMax - xMin + 1;
            var ny = yMax - yMin + 1;
            var qc = nx + ny;

            // One quad per line; a level needing no quads or 10000 or more is skipped.
            if (qc <= 0 || qc >= 10000) continue;
            Drawing.SetWhiteTexture(gui.CurrentUiMesh);
            var colors = Drawing.AddTriangulatedQuads(gui.CurrentUiMesh, qc);

            // Each line is currentZoom thick in model space, one screen unit wide; vertical lines
            // fill colors[0..nx-1] and horizontal ones follow from index nx.
            var r = new PgRect(origin.X + (xMin * gridStepModel), srcInner.Top, currentZoom, srcInner.Height);
            for (var x = 0; x < nx; ++x, r.X += gridStepModel)
                colors[x].Set(r, lineColor);
            r = new PgRect(srcInner.Left, origin.Y + (yMin * gridStepModel), srcInner.Width, currentZoom);
            for (var y = 0; y < ny; ++y, r.Y += gridStepModel)
                colors[nx + y].Set(r, lineColor);
        }
    }
}

internal struct CanvasView
{
    /// <summary>
    /// Offset moves the camera target in the ground plane; ZoomFactor multiplies the framing
    /// distance, so larger values sit farther away.
    /// </summary>
    public Vector2 Offset;
    public float ZoomFactor;

    // Tilt is spatial placement, not an overlay adjustment. Like offset and zoom, it is primary state so
    // widgets opened while the world is tilted remain aligned with the world through later camera motion.
    public float Heading; // radians, turn around the screen normal
    public float Pitch; // radians, back/front top edge turns away

    public static CanvasView Default => new() { ZoomFactor = 1 };

    public readonly PerspectiveCamera ToCamera(PgRect viewport)
    {
        // Starts from the framing camera for the viewport and builds the orbit from pitch about X
        // followed by heading about Z.
        var camera = PerspectiveCamera.Framing(viewport, MathF.PI / 3);
        var orbit = Matrix4x4.CreateRotationX(-Pitch) * Matrix4x4.CreateRotationZ(Heading);
        var distance = Vector3.Distance(camera.Position, camera.Target) * ZoomFactor;
        camera.Target += new Vector3(Offset, 0);
        // The eye orbits the target, so the origin stays pinned where Offset put it.
        camera.Position = camera.Target + Vector3.TransformNormal(new Vector3(0, 0, distance), orbit);
        // Up follows the same orbit, so heading turns the picture around the screen normal instead
        // of only moving the eye.
        camera.Up = Vector3.TransformNormal(new Vector3(0, -1, 0), orbit);
        // Far scales with distance, keeping the ground within range at any zoom.
        camera.Far = distance * 10;
        return camera;
    }
}

internal struct CanvasTransform
{
    /// <summary>
    /// False until CreateCanvasTransform seeds TargetView and SmoothSpeed on first use.
    /// </summary>
    public bool IsInitialized;

    // Actual camera transform, approaches target for smooth zooming.
    public Matrix4x4 Current;

    /// <summary>
    /// Rebuilt from TargetView on every Update; Zoom reads it, so its matrix lags TargetView
    /// changes until the next Update.
    /// </summary>
    public PerspectiveCamera Target;
    public CanvasView TargetView;

    public float SmoothSpeed;

    // Window resizes change viewport width and height together, changing the framed camera's aspect.
    // Transform components lose that relationship, so a resize must snap instead of lazily settling.
    public PgRect LastViewport;

    public void Zoom(float scale, Vector2 screenOrigin, PgRect viewport)
    {
        var framingDistance = FramingDistance(viewport);
        // The new zoom is the old one times (2 - scale): scale 1.1 turns 1.0 into 0.9 and scale
        // 0.9 turns it into 1.1. The floor keeps the camera distance, framing distance times
        // ZoomFactor, at least twice the near plane.
        var minZoom = Math.Max(TargetView.ZoomFactor * (2 - scale), Target.Near * 2 / framingDistance);
        // The chosen point has to stay under the cursor instead of the scene staying centered.
        if (PointOnGround(screenOrigin, viewport) is { } point)
        {
            // Scales the target's distance from the ground point by the zoom ratio about that
            // point; Offset is stored relative to viewport.Center.
            var target = point + (Target.Target - point) * (minZoom / TargetView.ZoomFactor);
            TargetView.Offset = new Vector2(target.X, target.Y) - viewport.Center;
        }

        TargetView.ZoomFactor = minZoom;
    }

    // Finds the world point under a screen position by projecting that position down through the
    // (possibly tilted) camera onto the ground (z = 0).
    private readonly Vector3? PointOnGround(Vector2 screen, PgRect viewport)
    {
        // Uses the target camera, not the eased Current matrix, so repeated zoom steps anchor on
        // where the view is heading; a singular matrix yields no point.
        if (!Matrix4x4.Invert(Target.ToMatrix(viewport), out var inverse))
            return null;

        // Depths 0 and 1 give points on the near and far planes; their difference is the view ray.
        var near = Unproject(new Vector3(screen, 0), inverse);
        var direction = Unproject(new Vector3(screen, 1), inverse) - near;
        // A ray parallel to the ground never meets it.
        if (MathF.Abs(direction.Z) < 1e-6f)
            return null;

        // Solves near.Z + t * direction.Z = 0; a negative t means the ground lies behind the eye,
        // so no point is returned.
        var distance = -near.Z / direction.Z;
        return distance >= 0 ? near + direction * distance : null;
    }

    private static Vector3 Unproject(Vector3 point, Matrix4x4 inverse)
    {
        // Dividing by W undoes the projection's perspective divide.
        var p = Vector4.Transform(new Vector4(point, 1), inverse);
        return new Vector3(p.X, p.Y, p.Z) / p.W;
    }

    /// <summary>
    /// The screen drag is scaled by zoom into world distance and turned by heading so it matches
    /// the rotated view; subtracting moves the target against the drag.
    /// </summary>
    public void Pan(Vector2 delta) =>
        TargetView.Offset -=
            Vector2.TransformNormal(delta * TargetView.ZoomFactor, Matrix3x2.CreateRotation(TargetView.Heading));

    // This is camera tilt, not turning an overlay -- nothing already open is rotated, everything after
    // is drawn through the tilted camera, so overlays and nodes alike end up living in the tilted space.
    public void Tilt(Vector2 delta)
    {
        // 0.005 radians per unit of drag; heading is left unbounded while pitch is clamped between
        // flat and nearly edge-on.
        TargetView.Heading += delta.X * 0.005f;
        TargetView.Pitch = Math.Clamp(TargetView.Pitch - delta.Y * 0.005f, 0, 1.5207964f); // up to 87 degrees
    }

    /// <summary>
    /// Restores the default view; Current then eases back to it over later Updates.
    /// </summary>
    public void Reset() => TargetView = CanvasView.Default;

    public void Update(Gui gui, PgRect viewport)
    {
        Target = TargetView.ToCamera(viewport);
        var targetMatrix = Target.ToMatrix(viewport);

        // On a viewport change Current jumps straight to the target; the first Update after start
        // takes this path unless the viewport equals the default rect.
        if (viewport != LastViewport)
        {
            LastViewport = viewport;
            Current = targetMatrix;
            return;
        }

        // Moves Current toward the target by scaling the remaining difference, entry by entry,
        // with the ease factor.
        Current = targetMatrix + (Current - targetMatrix) * Motion.EaseFactor(gui, SmoothSpeed);

        // Snaps once the largest difference among the checked upper-left, translation and
        // perspective entries drops below 0.001, so easing ends instead of approaching forever.
        var d = Current - targetMatrix;
        var delta = MathF.Max(
            MathF.Max(MathF.Max(MathF.Abs(d.M11), MathF.Abs(d.M12)), MathF.Max(MathF.Abs(d.M21), MathF.Abs(d.M22))),
            MathF.Max(MathF.Max(MathF.Abs(d.M41), MathF.Abs(d.M42)), MathF.Max(MathF.Abs(d.M14), MathF.Abs(d.M24))));
        if (delta < 0.001f) Current = targetMatrix;
    }

    // Zoom is compared through how far away the standard viewport puts the camera.
    private static float FramingDistance(PgRect viewport)
    {
        // Uses the same framing as ToCamera, so ZoomFactor 1 corresponds to this distance.
        var standard = PerspectiveCamera.Framing(viewport, MathF.PI / 3);
        return Vector3.Distance(standard.Position, standard.Target);
    }
}

internal sealed class SavedAccountList
{
    private DirectoryClient _client;
    private SavedAccount[] _accounts;

    public SavedAccountList(DirectoryClient directory)
    {
        _client = directory;
        // Loaded once here; only logging out a non-current account reloads it.
        _accounts = directory.SavedAccounts();
    }

    public bool IsEmpty => _accounts.Length == 0;

    public void Draw(Gui gui, AppScope appScope)
    {
        // Null when no account is signed in, in which case no row counts as current.
        var current = appScope.Directory.Account?.AccountId;
        using var _ = gui.Node().Width(Size.Expand())
            .Gap(2)
            .Enter();

        foreach (var account in _accounts)
        {
            // Scopes each row's ids by account so interaction state follows the account rather
            // than the row position.
            using var __ = gui.EnterDataScope(account.AccountId.GetHashCode());
            var isCurrent = account.AccountId == current;
            using var ___ = gui.Node()
                .Width(Size.Expand())
                .Height(44)
                .PaddingX(8)
                .FlowX()
                .Gap(10)
                .ContentAlignY(0.5f)
                .Enter();
            var interactable = gui.CurrentNode.GetInteractable();
            // The current account gets no hover highlight and no left-click switch.
            if (interactable.OnHover() && !isCurrent)
                gui.DrawSdBackgroundRect(6)
                    .SolidColor(Colors.SurfaceHover);

            MainChrome.DrawPerson(gui, account.AccountId, account.Name, account.Email);

            if (isCurrent)
            {
                gui.SetTextColor(Colors.TextMuted);
                gui.DrawText(UiText.SignedIn);
            }
            else
            {
                Icons.DrawIcon(gui, Icons.ChevronRight, 10, Colors.TextMuted);
                if (interactable.OnClick(MouseButtons.Main))
                    appScope.SwitchAccount(account);
            }

            // Separate from left-click: the account stays one click away when you actually mean it.
            if (interactable.OnClick(MouseButtons.Secondary))
                gui.OpenContextMenu(ShowMenu);
            // Ends the iteration; ShowMenu and LogOut below are local functions capturing this
            // row's account and isCurrent.
            continue;

            void ShowMenu(ContextMenuBuilder menu)
            {
                menu.Add(UiText.LogOut, Icons.Locked, LogOut);

                void LogOut()
                {
                    // The current account logs out through the app scope; any other is logged out
                    // in the directory client and the list is reloaded from it.
                    if (isCurrent) appScope.Logout();
                    else
                    {
                        ClientData.Run(() => _client.Logout(account));
                        _accounts = _client.SavedAccounts();
                    }
                }
            }
        }
    }
}

internal sealed class ThemeTransition
{
    /// <summary>
    /// True from BeginCapture until BeginReveal.
    /// </summary>
    public bool Capturing { get; private set; }
    private bool _registered;
    /// <summary>
    /// Holds the old-theme image; each capture replaces it and the previous one is retired rather
    /// than disposed at once.
    /// </summary>
    private PgTexture _snapshot;

    /// <summary>
    /// Starts a capture: the next frame is drawn into a texture and copied into a snapshot the size
    /// of the window in pixels, which the reveal then uncovers.
    /// </summary>
    public void BeginCapture(Gui gui, float pixelsPerUnit)
    {
        // A snapshot left from an earlier reveal is retired before a new one is made.
        Retire(gui);
        // The snapshot matches the window in pixels and is at least 1x1, so a zero-size window
        // still gets a valid texture.
        var size = gui.Rect.Size * pixelsPerUnit;
        _snapshot = PgTexture.Create(Math.Max(1, (int)MathF.Ceiling(size.X)), Math.Max(1, (int)MathF.Ceiling(size.Y)),
            TextureFormat.Rgba, TextureFiltering.Linear);
        // -1 keeps DrawReveal idle until BeginReveal sets 0.
        _progress = -1;
        Capturing = true;
    }

    public void PresentCapture(Gui gui, PgRenderTarget target)
    {
        // Drawn relative to the root above the debug overlay so the effect covers the whole
        // window.
        using (gui.Node().PositionRelativeToRoot().Enter())
        {
            gui.SetZIndex(ZIndexes.DebugOverlay + 1);
            // The capture effect copies the frame into the snapshot while passing it through, so
            // this frame still looks unchanged.
            gui.DrawRenderTarget(target)
                .CustomEffect(CaptureEffect, new CaptureArgs
                {
                    Input = target,
                    Snapshot = _snapshot
                });
        }

        // Requests another frame right away rather than waiting for input.
        gui.RequestFrameIn(0);
    }

    public void BeginReveal()
    {
        Capturing = false;
        _progress = 0;
    }

    public void DrawReveal(Gui gui)
    {
        // Retired snapshots are released before the idle check, so they are freed even when no
        // reveal runs.
        ReleaseRetired(gui);
        if (_progress < 0) return;

        // Only the first pass of a frame advances the reveal.
        if (gui.State.IsFirstPassThisFrame())
            Motion.Progress(gui, ref _progress, 1, 0.45f, 1 / 30f);
        // At 1 the snapshot is fully uncovered, so it is retired and the transition goes idle.
        if (_progress >= 1)
        {
            Retire(gui);
            _progress = -1;
            return;
        }

        var rect = gui.Rect;
        var origin = new Vector2(rect.Center.X, rect.Y);
        // The circle grows from the top-center point with a cubic ease-out up to the distance to
        // the bottom-right corner, which it reaches at progress 1; at progress 0.5 it is 0.875 of
        // that.
        var radius = (1 - MathF.Pow(1 - _progress, 3)) * Vector2.Distance(origin, rect.BottomRight);
        var center = default(Vector2);
        // The drawn shape is the window minus the circle, so the old snapshot stays visible
        // outside it while the new theme shows inside; center receives the shape's reference
        // point.
        var shape = SdShape.Subtract(rect.Center, SdShape.Rectangle(rect.Size),
            origin, SdShape.Circle(radius),
            ref center);

        using (gui.Node().PositionRelativeToRoot().Enter())
        {
            gui.SetZIndex(ZIndexes.DebugOverlay + 1);
            gui.DrawSdShape(center, shape)
                .Texture(_snapshot, new SdTextureArgs { Size = rect.Size, Offset = rect.Center - center });
        }

        gui.RequestFrameIn(0);
    }

    // A frame already being drawn may still reference this texture, so it outlives the swap.
    private void Retire(Gui gui)
    {
        // Only textures with a nonzero handle are queued, tagged with the completed-frame count at
        // retirement.
        if (_snapshot?.Handle.IsNotZero() == true)
            _retired.Add((_snapshot, gui.State.CompletedFrameCount));
        _snapshot = default;
    }

    private void ReleaseRetired(Gui gui)
    {
        for (var i = _retired.Count - 1; i >= 0; i--)
            if (gui.State.CompletedFrameCount > _retired[i].FrameIndex + 2)
            {
                _retired[i].Texture.Dispose();
                _retired.RemoveAt(i);
            }

        // Keeps frames coming while anything is pending so retired textures are eventually freed.
        if (_retired.Count > 0) gui.RequestFrameIn(0);
    }

    // Copies the live frame into the snapshot, then passes it on to the output unchanged.
    private static void Capture(in CaptureArgs args, ref PgRenderCommands cmd)
    {
        var region = cmd.RegionOf(args.Input);
        cmd.Blit(args.Input, region, args.Snapshot);
        cmd.Blit(args.Input, region, cmd.Output);
    }

    private readonly List<(PgTexture Texture, ulong FrameIndex)> _retired = [];
    private float _progress = -1;

    private static readonly TagId CaptureEffect = "Torridor.ThemeTransition.Capture";

    /// <summary>
    /// Fixed sequential layout for the arguments handed to the custom effect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct CaptureArgs
    {
        public PgRenderTarget Input;
        public PgTexture Snapshot;
    }
}

internal static class TitleBar
{
    public static EnteredLayoutNodeScope Enter(Gui gui, AppScope appScope)
    {
        // With no chrome, no caption or buttons are drawn and the bar keeps 10 units of right
        // padding; otherwise the buttons sit flush with the right edge.
        var chrome = appScope.WindowChrome;
        LayoutNode node;
        using (gui.Node().Name("title-bar")
                   .Height(40)
                   .Width(Size.Expand())
                   .PaddingLeft(12)
                   .PaddingRight(chrome == null ? 10 : 0)
                   .FlowX()
                   .Gap(10)
                   .ContentAlignY(0.5f)
                   .Enter())
        {
            AppLogo.Draw(gui, 22);
            // Created here but entered only when returned, so the caller's content lands between
            // the logo and the window buttons.
            node = gui.Node()
                .Height(Size.Expand())
                .Width(Size.Expand())
                .FlowX()
                .Gap(10)
                .ContentAlignY(0.5f)
                .ContentAlignX(1);

            if (chrome != null)
            {
                TagId hitCaption;
                using (gui.EnterDataScope("window-chrome"))
                {
                    // The caption interactable belongs to the title-bar node; it claims main
                    // pointer-down and its id is passed on to SetHitTargets as the caption target.
                    var caption = InteractableElementUtils.GetInteractable(gui, gui.CurrentNode, "window-caption");
                    caption.OnPointerDown(MouseButtons.Main);
                    hitCaption = caption.Id;
                }

                DrawButtons(gui, chrome, hitCaption);
            }
        }

        // The link question is drawn after the bar's scope closes and before the caller enters the
        // returned node.
        if (appScope.AskedLink != null)
            DesktopAppLinks.DrawQuestion(gui, appScope);
        return node.Enter();
    }

    private static void DrawButtons(Gui gui, IWindowChrome chrome, TagId caption)
    {
        // Same data scope name as the caption, so button ids are scoped alike.
        using var _ = gui.EnterDataScope("window-chrome");
        using var scope = gui.Node().Height(Size.Expand()).FlowX().Enter();
        var hitMinimize = DrawButton(gui, chrome, WindowButton.Minimize, "window-minimize");
        var hitMaximize = DrawButton(gui, chrome, WindowButton.Maximize, "window-maximize");
        var hitClose = DrawButton(gui, chrome, WindowButton.Close, "window-close");
        // All four ids go to the chrome together for its hit testing.
        chrome.SetHitTargets(caption, hitMinimize, hitMaximize, hitClose);
    }

    private static TagId DrawButton(Gui gui, IWindowChrome chrome, WindowButton button, string id)
    {
        // A caption-button click must never drag the window (or run the icon's menu).
        using var _ = gui.Node().Width(46).Height(Size.Expand()).Enter();
        var interactable = InteractableElementUtils.GetInteractable(gui, gui.CurrentNode, id);
        interactable.OnPointerDown(MouseButtons.Main);

        // Hover and press state come from the chrome, not from the gui interactable.
        var hovered = chrome.Hovered == button;
        var pressed = chrome.Pressed == button;
        // Close switches to accent colors when hovered or pressed; the other buttons use surface
        // shades.
        var onAccent = button == WindowButton.Close && (hovered || pressed);
        if (onAccent)
            gui.DrawSdBackgroundRect()
                .SolidColor(pressed ? Colors.ClosePressed : Colors.CloseHover);
        else if (pressed)
            gui.DrawSdBackgroundRect()
                .SolidColor(Colors.SurfaceActive);
        else if (hovered)
            gui.DrawSdBackgroundRect()
                .SolidColor(Colors.SurfaceHover);

        var color = onAccent ? Colors.OnAccent : Colors.TextTitle;
        var center = gui.CurrentNode.Rect.Center;
        // Half-size of each glyph, so glyphs span 10 units around the button center.
        const float G = 5f;

        switch (button)
        {
            case WindowButton.Minimize:
                gui.DrawLine(new Vector2(center.X - G, center.Y), new Vector2(center.X + G, center.Y), color);
                break;
            // When maximized, the glyph is a smaller square shifted down-left plus two lines
            // forming the top and right edges of a square behind it.
            case WindowButton.Maximize when chrome.IsMaximized:
                gui.DrawSdRect(new PgRect(center.X - G, center.Y - G + 2, 2 * G - 2, 2 * G - 2), 1)
                    .Stroke(color);
                gui.DrawLine(new Vector2(center.X - G + 2, center.Y - G), new Vector2(center.X + G, center.Y - G),
                    color);
                gui.DrawLine(new Vector2(center.X + G, center.Y - G), new Vector2(center.X + G, center.Y + G - 2),
                    color);
                break;
            case WindowButton.Maximize:
                gui.DrawSdRect(new PgRect(center.X - G, center.Y - G, 2 * G, 2 * G), 1)
                    .Stroke(color);
                break;
            case WindowButton.Close:
                gui.DrawLine(new Vector2(center.X - G, center.Y - G), new Vector2(center.X + G, center.Y + G), color);
                gui.DrawLine(new Vector2(center.X - G, center.Y + G), new Vector2(center.X + G, center.Y - G), color);
                break;
        }

        return interactable.Id;
    }
}

internal static class UpdateScreen
{
    public static void Draw(Gui gui, AppScope appScope, IClientUpdater updater, string serverVersion)
    {
        // Draws the title bar with nothing added to its content area.
        using (TitleBar.Enter(gui, appScope))
        {
        }

        // State lives with the current scope; isNew is true only on first use, which starts the
        // update.
        var state = ScopedGui.Current.GetObj<State>(out var isNew);
        var picker = gui.GetPicker<string>();
        if (isNew)
            picker.Open(updater.Update());
        // Any string the picker yields is kept as the error to show.
        if (picker.TryGetPicked(out var error))
            state.Error = error;
        using var __ = MessagePage.Enter(gui, "update-screen",
            UiText.UpdatingTorridor, UiText.ServerRunsVersion(serverVersion), 340);
        if (state.Error != null) gui.DrawHint(state.Error, Colors.Danger);
        else gui.DrawHint(UiText.DownloadingUpdate(updater.Progress), Colors.Text);
        // Retrying clears the error first, so the progress hint shows again while the new update
        // runs.
        if (state.Error != null && gui.Button(UiText.TryAgain))
        {
            state.Error = null;
            picker.Open(updater.Update());
        }
    }

    private sealed class State
    {
        public string? Error;
    }
}
