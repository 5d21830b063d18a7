using System.Numerics;

namespace RalnoNia;

/// <summary>
/// The side of a split whose size the ratio and the handle control; the other side takes the rest.
/// </summary>
public enum ResizableSplitSide
{
    Primary,
    Secondary,
}

/// <summary>
/// What a split keeps between frames: the controlled side's share of the space.
/// </summary>
public struct ResizableSplitState
{
    /// <summary>
    /// The controlled side's share of the space beside the handle, between 0 and 1. A zeroed state
    /// splits evenly.
    /// </summary>
    public float Ratio;

    /// <summary>
    /// Whether the controlled side slides in and out when it is shown or hidden.
    /// </summary>
    public bool Animate;

    // How far the controlled side is shown, 0 to 1; eased while Animate is set.
    internal float Shown;
    internal bool Seen;
    internal float DragStartRatio;

    public ResizableSplitState(float ratio, bool animate = true)
    {
        Ratio = ratio;
        Animate = animate;
    }
}

public struct ResizableSplitOptions
{
    /// <summary>The handle's thickness along the split's axis.</summary>
    public float HandleWidth;
    public float MinPrimaryWidth;
    public float MinSecondaryWidth;
    public ResizableSplitSide ControlledSide;
    /// <summary>The line down the handle's middle, and the colour it takes while hovered or dragged.</summary>
    public PgColor HandleColor;
    public PgColor HandleHoverColor;
}

/// <summary>
/// The nodes of one split, laid out in the order primary, handle, secondary: enter each to draw it.
/// </summary>
public struct ResizableSplitResult
{
    public LayoutNode Primary;
    public LayoutNode Secondary;
    public LayoutNode Handle;
    public bool ShouldDrawPrimary;
    public bool ShouldDrawSecondary;
    public bool ShouldDrawHandle;
    public Axis Axis;
    public ResizableSplitOptions Options;
    /// <summary>The space beside the handle, from the last layout.</summary>
    public float Available;

    /// <summary>
    /// Draws the handle and moves the ratio while it is dragged. Does nothing while the controlled
    /// side is hidden.
    /// </summary>
    public void DrawHandle(Gui gui, ref ResizableSplitState state)
    {
        if (!ShouldDrawHandle)
            return;
        using var _ = Handle.Enter();
        var interactable = gui.CurrentNode.GetInteractable();
        var drag = default(DragArgs);
        if (interactable.OnDragStart())
            state.DragStartRatio = ResizableSplit.RatioOf(state);
        bool dragging = interactable.OnDrag(ref drag);
        if (dragging && Available > 0)
        {
            float moved = Axis == Axis.X ? drag.AccumulatedDragDelta.X : drag.AccumulatedDragDelta.Y;
            // Moving the handle towards the secondary side grows the primary one.
            if (Options.ControlledSide == ResizableSplitSide.Secondary)
                moved = -moved;
            state.Ratio = ResizableSplit.Clamp(state.DragStartRatio + moved / Available, Available, Options);
        }

        bool hot = dragging || interactable.OnHover();
        if (hot)
            gui.SetCursor(Axis == Axis.X ? PgCursor.HorizontalResize : PgCursor.VerticalResize);
        var rect = gui.CurrentNode.Rect;
        float thickness = hot ? 2f : 1f;
        var line = Axis == Axis.X
            ? new PgRect(rect.X + (rect.Width - thickness) / 2, rect.Y, thickness, rect.Height)
            : new PgRect(rect.X, rect.Y + (rect.Height - thickness) / 2, rect.Width, thickness);
        gui.DrawRect(line, hot ? Options.HandleHoverColor : Options.HandleColor);
    }
}

/// <summary>
/// Two panes in the current node with a draggable handle between them. The current node flows along
/// the split's axis; the controlled side is sized from the state's ratio, the other expands.
/// </summary>
public static class ResizableSplit
{
    /// <summary>Splits left from right.</summary>
    public static ResizableSplitResult Horizontal(Gui gui, ref ResizableSplitState state, bool reserveHandle, ResizableSplitOptions options) =>
        Create(gui, Axis.X, ref state, reserveHandle, options);

    /// <summary>
    /// Splits the current node along <paramref name="axis"/>. Without <paramref name="reserveHandle"/>
    /// the controlled side and the handle are hidden and the other side takes all the space.
    /// </summary>
    public static ResizableSplitResult Create(Gui gui, Axis axis, ref ResizableSplitState state, bool reserveHandle, ResizableSplitOptions options)
    {
        var parent = gui.CurrentNode;
        parent.FlowDir(axis);
        var inner = parent.ComputeInnerRect();
        float available = MathF.Max(0f, (axis == Axis.X ? inner.Width : inner.Height) - options.HandleWidth);

        float target = reserveHandle ? 1f : 0f;
        if (!state.Seen || !state.Animate)
            state.Shown = target;
        else if (state.Shown != target)
        {
            // A quarter second from hidden to shown; DeltaTime is 0 in a frame's later passes.
            float step = gui.Time.DeltaTime / 0.25f;
            state.Shown = MathF.Abs(target - state.Shown) <= step ? target : state.Shown + MathF.Sign(target - state.Shown) * step;
            gui.RequestFrameIn(0f);
        }
        state.Seen = true;

        var result = new ResizableSplitResult { Axis = axis, Options = options, Available = available };
        bool shown = state.Shown > 0f;
        // The first layout has no size yet: the controlled side takes its share as a percentage.
        Size controlled = available > 0
            ? Size.Pixels(Clamp(RatioOf(state), available, options) * available * state.Shown)
            : Size.Percentage(RatioOf(state) * state.Shown);
        bool primaryControlled = options.ControlledSide == ResizableSplitSide.Primary;

        result.Primary = Pane(gui, axis, primaryControlled ? controlled : Size.Expand(), shown || !primaryControlled);
        result.Handle = Pane(gui, axis, shown ? options.HandleWidth : 0f, shown);
        result.Secondary = Pane(gui, axis, primaryControlled ? Size.Expand() : controlled, shown || primaryControlled);
        result.ShouldDrawPrimary = shown || !primaryControlled;
        result.ShouldDrawSecondary = shown || primaryControlled;
        result.ShouldDrawHandle = shown;
        return result;
    }

    static LayoutNode Pane(Gui gui, Axis axis, Size main, bool visible)
    {
        var node = gui.Node();
        if (axis == Axis.X)
            node.Width(visible ? main : 0f).Height(Size.Expand());
        else
            node.Height(visible ? main : 0f).Width(Size.Expand());
        return node;
    }

    internal static float RatioOf(in ResizableSplitState state) => state.Ratio > 0f ? state.Ratio : 0.5f;

    /// <summary>The ratio kept inside what leaves each side its minimum, when there is room for both.</summary>
    internal static float Clamp(float ratio, float available, in ResizableSplitOptions options)
    {
        float minControlled = options.ControlledSide == ResizableSplitSide.Primary ? options.MinPrimaryWidth : options.MinSecondaryWidth;
        float minOther = options.ControlledSide == ResizableSplitSide.Primary ? options.MinSecondaryWidth : options.MinPrimaryWidth;
        float low = Math.Clamp(minControlled / available, 0f, 1f);
        float high = Math.Clamp(1f - minOther / available, 0f, 1f);
        return low > high ? Math.Clamp(ratio, 0f, 1f) : Math.Clamp(ratio, low, high);
    }
}
