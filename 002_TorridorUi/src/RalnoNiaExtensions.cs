using System.Numerics;
using RalnoNia;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui;

/// <summary>Extension methods for RalnoNia widget authoring.</summary>
public static class RalnoNiaExtensions
{
    /// <summary>
    /// Per-call-site animation state kept in gui storage across frames, so each AnimateNode call
    /// site keeps its own previous position and offset.
    /// </summary>
    private struct AnimInfo {
        public Vector2 PreviousPosition;
        public Vector2 Offset;
        public ulong InitializedFrame;
        public ulong LastDrawnFrame;
        public bool HasPosition;
        public bool IsReadyToAnimate;
    }

    /// <summary>
    /// Eases <paramref name="layoutNode"/> between its previous position and its newly-set one. <paramref name="relativeTo"/> defaults to its
    /// parent. Returns the current animation offset.
    /// </summary>
    public static Vector2 AnimateNode(this Gui gui, LayoutNode layoutNode, bool enabled = true, float speed = 22.0f, LayoutNode? relativeTo = null, Vector2? pin = null) {
        ref AnimInfo anim = ref gui.Storage.GetStruct<AnimInfo>();

        // A zero-width rect is treated as not laid out yet, so the last known position is reused
        // instead of jumping to a bogus one.
        Vector2 currentPos = layoutNode.Rect.Width > 0
            ? layoutNode.Rect.Position - (relativeTo ?? layoutNode.Parent!).Rect.Position
            : anim.PreviousPosition;

        ulong completed = gui.State.CompletedFrameCount;
        // A gap of more than one completed frame means the node wasn't drawn in between, so the
        // stale position is dropped rather than animating from it.
        bool reset = anim.HasPosition && completed > anim.LastDrawnFrame + 1;
        anim.LastDrawnFrame = completed;

        // Pinning puts the node at an absolute position above other content, unclipped by its
        // parent, and records the current position so releasing the pin eases from there.
        if (pin is { } pinned) {
            anim.PreviousPosition = currentPos;
            anim.Offset = pinned - layoutNode.Rect.Position;
            anim.HasPosition = true;
            anim.IsReadyToAnimate = true;

            gui.SetZIndex(1000);
            // The clip rect is the gui rect mapped back through the inverse transform, so the
            // translated node isn't clipped by its parent.
            gui.SetClipRect(PgRect.Transform(ref gui.Rect, ref gui.State.Transform.TransformInverse));
            gui.SetLocalTranslation(anim.Offset);

            return anim.Offset;
        }

        // While disabled the position is still tracked, so re-enabling doesn't animate from an old
        // spot.
        if (!enabled) {
            anim.PreviousPosition = currentPos;
            anim.Offset = Vector2.Zero;
            anim.HasPosition = true;
            anim.IsReadyToAnimate = true;
            return Vector2.Zero;
        }

        // The first frame only records the position, and the next frame still doesn't animate,
        // which keeps the initial layout pass from being eased in.
        if (!anim.HasPosition || reset) {
            anim.PreviousPosition = currentPos;
            anim.Offset = Vector2.Zero;
            anim.InitializedFrame = completed;
            anim.HasPosition = true;
            anim.IsReadyToAnimate = false;
            return Vector2.Zero;
        }

        if (!anim.IsReadyToAnimate) {
            // Until a frame past initialization, positions are followed without offset, so layout
            // settling isn't treated as movement.
            if (completed <= anim.InitializedFrame + 1) {
                anim.PreviousPosition = currentPos;
                return Vector2.Zero;
            }

            anim.IsReadyToAnimate = true;
        }

        // A moved node keeps its visual spot: the jump is added to the offset, eg moving from
        // (0,0) to (100,0) gives offset (-100,0), which then eases to zero.
        if (Vector2.DistanceSquared(anim.PreviousPosition, currentPos) > 0.0001f) {
            anim.Offset += anim.PreviousPosition - currentPos;
            anim.PreviousPosition = currentPos;
        }

        Motion.Ease(gui, ref anim.Offset, Vector2.Zero, speed);
        // With no offset left, the transform is left untouched.
        if (anim.Offset == Vector2.Zero) return Vector2.Zero;

        gui.SetLocalTranslation(anim.Offset);
        return anim.Offset;
    }

    /// <summary>The <see cref="DataScopeHandle"/> of the currently active <see cref="DataScopeId"/>.</summary>
    public static unsafe DataScopeHandle CurrentDataScope(this Gui gui) {
        return new DataScopeHandle(gui.InternalData.DataScopeSystem.CurrentScope);
    }

    /// <summary>
    /// Resumes <paramref name="parent"/>'s <see cref="DataScopeId"/>, enters a new one which can access
    /// it, then returns to the original <see cref="DataScopeId"/> upon leaving scope.
    /// </summary>
    public static unsafe DataScopeScope EnterDataScope(this Gui gui, DataScopeHandle parent, TagId id) {
        // The current scope is captured before switching, so the returned scope restores it on
        // dispose.
        var returnScope = gui.InternalData.DataScopeSystem.CurrentScope;
        var parentScope = new DataScopeScope {
            Gui = gui,
            PrevScope = parent.Scope,
        };
        // Disposing this scope makes the parent's scope current, so the new scope is entered as
        // its child.
        parentScope.Dispose();

        gui.EnterDataScope(id);
        return new DataScopeScope {
            Gui = gui,
            PrevScope = returnScope,
        };
    }

    /// <summary>
    /// Offsets the current transform matrix with a translation, without affecting control rects,
    /// ie. visually moving the current transformed space rather than creating a new one. Only affects subsequent
    /// use of the transform matrix and does not offset already drawn elements.
    /// </summary>
    public static void SetLocalTranslation(this Gui gui, Vector2 translation) {
        // The product already holds the current transform, so SetTransform must not multiply it in again.
        gui.SetTransform(
            Matrix4x4.CreateTranslation(new Vector3(translation, 0)) * gui.State.Transform.Transform, false);
    }

    /// <summary>Whether a ctrl key is currently held down (as observed by pressing or releasing any ctrl key).</summary>
    public static bool OnControlHold(this TransformedInput input) {
        return input.OnKeyHold(Key.LeftCtrl) || input.OnKeyHold(Key.RightCtrl);
    }

    /// <summary>Whether a ctrl key is currently held down, asked from an interactable's gui.</summary>
    public static bool OnControlHold(this Interactable interactable) {
        return interactable.Gui.Input.OnControlHold();
    }

    /// <summary>Whether a shift key is currently held down (as observed by pressing or releasing any shift key).</summary>
    public static bool OnShiftHold(this TransformedInput input) {
        return input.OnKeyHold(Key.LeftShift) || input.OnKeyHold(Key.RightShift);
    }

    /// <summary>Whether an alt key is currently held down (as observed by pressing or releasing any alt key).</summary>
    public static bool OnAltHold(this TransformedInput input) {
        return input.OnKeyHold(Key.LeftAlt) || input.OnKeyHold(Key.RightAlt);
    }

    /// <summary>
    /// The <see cref="OpenMode"/> chosen by the modifier keys: ctrl forces a new tab, shift also switches to it; otherwise a tab that already shows it.
    /// </summary>
    public static OpenMode OpenModeFromModifiers(this Gui gui) {
        // Without ctrl, shift alone doesn't force a new tab.
        if (!gui.Input.OnControlHold()) return OpenMode.Tab;
        return gui.Input.OnShiftHold() ? OpenMode.NewTab : OpenMode.New;
    }

    /// <summary>
    /// Whether <paramref name="input"/> opens this frame: a left-click (or <paramref name="clickCount"/> clicks if
    /// <paramref name="clickCount"/> > 0) maps to an <see cref="OpenMode"/> by the modifier
    /// keys, and a middle-click opens it in a new tab.
    /// </summary>
    public static bool OnOpenClick(this Interactable input, Gui gui, out OpenMode openMode, int clickCount = 0) {
        // Middle-click is checked first and ignores modifiers and clickCount.
        if (input.OnClick(MouseButtons.Middle)) {
            openMode = OpenMode.New;
            return true;
        }

        if (clickCount == 0 ? input.OnClick(MouseButtons.Left) : input.OnClick(clickCount, MouseButtons.Left)) {
            openMode = gui.OpenModeFromModifiers();
            return true;
        }

        openMode = OpenMode.Tab;
        return false;
    }

    /// <summary>The current picker of value type <typeparamref name="T"/>.</summary>
    public static Picker<T> GetPicker<T>(this Gui gui) {
        return ScopedGui.Current.GetObj<Picker<T>>();
    }
}
