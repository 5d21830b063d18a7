using System.Numerics;
using RalnoNia.Internal;

namespace RalnoNia;

[Flags]
public enum PopupBehavior
{
    None = 0,
    CloseOnClickOutside = 1,
    CloseOnEscape = 2,
    /// <summary>Sized by its content (the default for a size of Fit).</summary>
    ContentBounds = 4,
    KeepOpenIfLayoutChanged = 8,
    OutsideCanCloseAndHideOthers = 16 | CloseOnClickOutside,
    SameLeftPlacementAsParent = 32,
    /// <summary>Shown while entered, never open or closed (a tooltip).</summary>
    Transient = 64,
    Default = CloseOnClickOutside | CloseOnEscape,
}

/// <summary>
/// Where a popup goes: the point at (AnchorX, AnchorY) of the anchor rect (fractions of its size)
/// meets the point at (PopupX, PopupY) of the popup, moved by Offset and kept inside Constraint.
/// </summary>
public unsafe struct PopupPlacement
{
    public PgRect AnchorRect;
    public LayoutNodeData* AnchorNode;
    public float AnchorX, AnchorY, PopupX, PopupY;
    public Vector2 OffsetPixels;
    public PgRect Constraint;

    public static PopupPlacement Anchored(LayoutNode node, float anchorX = 0f, float anchorY = 1f, float popupX = 0f, float popupY = 0f) =>
        new() { AnchorNode = node.DataPtr, AnchorRect = node.Rect, AnchorX = anchorX, AnchorY = anchorY, PopupX = popupX, PopupY = popupY };

    public static PopupPlacement Below(LayoutNode node) => Anchored(node, 0f, 1f, 0f, 0f);
    public static PopupPlacement RightOf(LayoutNode node) => Anchored(node, 1f, 0f, 0f, 0f);
    public static PopupPlacement AtPoint(Vector2 point) => AtRect(new PgRect(point, Vector2.Zero), 0f, 0f, 0f, 0f);

    public static PopupPlacement AtRect(PgRect rect, float anchorX, float anchorY, float popupX, float popupY) =>
        new() { AnchorRect = rect, AnchorX = anchorX, AnchorY = anchorY, PopupX = popupX, PopupY = popupY };

    public PopupPlacement Offset(float x, float y) { var p = this; p.OffsetPixels += new Vector2(x, y); return p; }

    public PopupPlacement ConstrainTo(PgRect rect) { var p = this; p.Constraint = rect; return p; }

    /// <summary>The popup's top-left corner for a popup of the size.</summary>
    public readonly Vector2 Compute(Vector2 size, PgRect screen)
    {
        PgRect anchor = AnchorNode != null ? AnchorNode->Rect : AnchorRect;
        Vector2 position = anchor.Position + anchor.Size * new Vector2(AnchorX, AnchorY) - size * new Vector2(PopupX, PopupY) + OffsetPixels;
        PgRect bounds = Constraint.Width > 0 && Constraint.Height > 0 ? Constraint : screen;
        position.X = MathF.Max(bounds.X, MathF.Min(position.X, bounds.Right - size.X));
        position.Y = MathF.Max(bounds.Y, MathF.Min(position.Y, bounds.Bottom - size.Y));
        return position;
    }
}

public unsafe struct PopupData
{
    public Gui Gui;
    public bool IsOpen;
    public int Depth;
    Interactable self;
    ulong selfPass;
    /// <summary>The last pass a popup entered inside this one was open; Escape closes that one first.</summary>
    public ulong InnerOpenPass;

    /// <summary>
    /// The popup's own interactable, as entered in this pass or the last (whose elements are still
    /// kept); none once it was not entered for longer, as its element is freed by then.
    /// </summary>
    public Interactable Self
    {
        readonly get => Gui.State.CompletedPassCount - selfPass <= 1 ? self : default;
        set => (self, selfPass) = (value, Gui.State.CompletedPassCount);
    }
}

public unsafe partial struct Popup
{
    PopupData* Data => DataPtr;

    public bool IsValid() => DataPtr != null;
    public bool IsOpen() => DataPtr != null && Data->IsOpen;

    /// <summary>Opens the popup; its focus scope becomes the active one, so what it holds may take the focus.</summary>
    public void Open()
    {
        Data->IsOpen = true;
        new FocusNavigationScope { DataPtr = DataPtr, Gui = Data->Gui }.SetActive();
        Data->Gui.RequestPass("popup opened");
    }

    public void Close(bool animate = true)
    {
        if (!Data->IsOpen) return;
        Data->IsOpen = false;
        Data->Gui.RequestPass("popup closed");
    }

    public void Toggle()
    {
        if (IsOpen()) Close(); else Open();
    }

    public PopupScope Enter(PopupPlacement placement, PopupBehavior behavior) => Enter(placement, Size.Fit, Size.Fit, behavior);

    /// <summary>
    /// Draws the popup: a node over everything, placed against its anchor, on a z level above its
    /// parent's. With CloseOnClickOutside a press outside it (and outside popups inside it) closes
    /// it; with CloseOnEscape, Escape does, unless a popup inside it was open in the last pass.
    /// </summary>
    public PopupScope Enter(PopupPlacement placement, Size width = default, Size height = default, PopupBehavior behavior = PopupBehavior.Default)
    {
        var gui = Data->Gui;
        var scope = new PopupScope { StateScope = gui.EnterStateScope(), Popup = this };
        var outer = gui.State.CurrentPopup.DataPtr;
        int depth = outer != null ? outer->Depth + 1 : 1;
        Data->Depth = depth;
        gui.SetZIndex(gui.State.ZIndex + PopupZIndex * depth);
        gui.SetClipRect(gui.Rect, overrideClip: true);
        gui.State.CurrentPopup = this;
        gui.State.CurrentFocusNavigationScope = new FocusNavigationScope { DataPtr = DataPtr, Gui = gui };
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.Popup | GuiState.StateProp.FocusNavigationScope;

        var node = gui.InternalData.LayoutSystem.CreateNode(gui.InternalData.LayoutSystem.RootNode).Width(width).Height(height);
        node.PositionRelativeToRoot().SelfOffset(placement.Compute(node.Rect.Size, gui.Rect));
        scope.NodeScope = node.Enter();
        scope.Node = node;
        scope.Interactable = node.GetInteractable();
        // Inside the popup it is entered in, so a press in it is no press outside that one.
        if (outer != null) scope.Interactable.SetParent(outer->Self);
        Data->Self = scope.Interactable;
        bool inside = scope.Interactable.OnHover() || scope.Interactable.OnChildAny(Interactions.Hover);
        ref var devices = ref gui.InputSystem.Devices;
        bool press = devices.Mouse.OnButtonDown(0) || devices.Mouse.OnButtonDown(1);
        if (Data->IsOpen && gui.State.IsFirstPassThisFrame() && (behavior & PopupBehavior.Transient) == 0)
        {
            if ((behavior & PopupBehavior.CloseOnClickOutside) != 0 && press && !inside && node.DataPtr->HasPreviousRect)
                Close();
            else if ((behavior & PopupBehavior.CloseOnEscape) != 0 && devices.Keyboard.OnKeyDown(Key.Escape)
                     && gui.State.CompletedPassCount - Data->InnerOpenPass > 1)
                Close();
        }
        if (outer != null && Data->IsOpen && (behavior & PopupBehavior.Transient) == 0)
            outer->InnerOpenPass = gui.State.CompletedPassCount;
        return scope;
    }

    public PopupScope Enter(PopupPlacement placement, Size width) => Enter(placement, width, Size.Fit);

    const int PopupZIndex = 1000;
}

public unsafe struct PopupScope : IDisposable
{
    public StateScope StateScope;
    public EnteredLayoutNodeScope NodeScope;
    public LayoutNode Node;
    public Interactable Interactable;
    public Popup Popup;

    public void Dispose()
    {
        NodeScope.Dispose();
        StateScope.Dispose();
    }
}

public enum ScrollBarVisibility
{
    /// <summary>The axis doesn't scroll.</summary>
    Never,
    /// <summary>A bar while the content overflows.</summary>
    Auto,
    /// <summary>Scrolls, with no bar.</summary>
    Hidden,
    /// <summary>A bar for a while after scrolling.</summary>
    OnScroll,
    /// <summary>A bar always.</summary>
    Persistent,
}

public struct ScrollViewArgs
{
    public ScrollBarVisibility VerticalBarVisibility;
    public ScrollBarVisibility HorizontalBarVisibility;
    /// <summary>Pixels one wheel step scrolls.</summary>
    public float WheelStep;

    public static ScrollViewArgs Vertical() => new() { VerticalBarVisibility = ScrollBarVisibility.Auto };
    public static ScrollViewArgs Horizontal() => new() { HorizontalBarVisibility = ScrollBarVisibility.Auto };
}

public unsafe struct ScrollViewData
{
    public Gui Gui;
    public LayoutNodeData* Container;
    public Vector2 Position;
    public ScrollViewArgs Args;
    public float LastScrollTime;
    public Vector2 DragStartPosition;
}

public unsafe partial struct ScrollView
{
    ScrollViewData* Data => (ScrollViewData*)DataPtr;

    public ScrollViewArgs Args => Data->Args;
    public LayoutNode ContainerNode => new(Data->Container);
    /// <summary>
    /// The translation the view gives its content on top of its layout, which callers add to a
    /// content rect to reach the view's own space: none, since the layout already places the content
    /// scrolled (LayoutNodeData.ScrollOffset).
    /// </summary>
    public Vector2 CurrentScrollPosition => Vector2.Zero;

    Vector2 ViewSize => Data->Container->Rect.Size;
    Vector2 ContentSize => new(Data->Container->X.ContentSize, Data->Container->Y.ContentSize);
    Vector2 MaxPosition => Vector2.Max(Vector2.Zero, ContentSize - ViewSize);

    public bool IsContentOverflowing() => MaxPosition.X > 0.5f || MaxPosition.Y > 0.5f;

    public void SetScrollPosition(Vector2 position)
    {
        var clamped = Vector2.Clamp(position, Vector2.Zero, MaxPosition);
        if (Data->Args.HorizontalBarVisibility == ScrollBarVisibility.Never) clamped.X = 0;
        if (Data->Args.VerticalBarVisibility == ScrollBarVisibility.Never) clamped.Y = 0;
        if (clamped == Data->Position) return;
        Data->Position = clamped;
        Data->Container->ScrollOffset = clamped;
        Data->LastScrollTime = Data->Gui.Time.Elapsed;
        Data->Gui.RequestPass("scrolled");
    }

    /// <summary>
    /// Scrolls as little as makes the rect (in content space, scrolled) visible with the padding.
    /// </summary>
    public void ScrollLeastAmountToMakeRectVisible(PgRect rect, float paddingY = 0f, float paddingX = 0f)
    {
        PgRect view = Data->Container->Rect;
        Vector2 position = Data->Position;
        if (rect.Y - paddingY < view.Y) position.Y -= view.Y - (rect.Y - paddingY);
        else if (rect.Bottom + paddingY > view.Bottom) position.Y += rect.Bottom + paddingY - view.Bottom;
        if (rect.X - paddingX < view.X) position.X -= view.X - (rect.X - paddingX);
        else if (rect.Right + paddingX > view.Right) position.X += rect.Right + paddingX - view.Right;
        SetScrollPosition(position);
    }

    bool TryGetBar(Axis axis, float thickness, out ControlCore.ScrollBarArgs args, ScrollBarVisibility visibility, float minHandleSize)
    {
        args = default;
        int a = (int)axis;
        float view = axis == Axis.X ? ViewSize.X : ViewSize.Y, content = axis == Axis.X ? ContentSize.X : ContentSize.Y;
        float position = axis == Axis.X ? Data->Position.X : Data->Position.Y;
        bool overflowing = content > view + 0.5f;
        bool show = visibility switch
        {
            ScrollBarVisibility.Persistent => true,
            ScrollBarVisibility.Auto => overflowing,
            ScrollBarVisibility.OnScroll => overflowing && Data->Gui.Time.Elapsed - Data->LastScrollTime < 1f,
            _ => false,
        };
        if (!show || view <= 0) return false;
        PgRect rect = Data->Container->Rect;
        args.Axis = axis;
        args.TrackRect = axis == Axis.Y ? new PgRect(rect.Right - thickness, rect.Y, thickness, rect.Height) : new PgRect(rect.X, rect.Bottom - thickness, rect.Width, thickness);
        float length = MathF.Max(minHandleSize, view * MathF.Min(1f, view / MathF.Max(content, 1f)));
        float travel = view - length;
        float t = content > view ? position / (content - view) : 0f;
        args.HandleRect = axis == Axis.Y ? new PgRect(args.TrackRect.X, rect.Y + travel * t, thickness, length) : new PgRect(rect.X + travel * t, args.TrackRect.Y, length, thickness);
        args.ScrollPerPixel = travel > 0 ? (content - view) / travel : 0f;
        return a >= 0;
    }

    public bool TryGetVerticalScrollBarArgs(float thickness, out ControlCore.ScrollBarArgs args, ScrollBarVisibility visibility, float minHandleSize) =>
        TryGetBar(Axis.Y, thickness, out args, visibility, minHandleSize);

    public bool TryGetHorizontalScrollBarArgs(float thickness, out ControlCore.ScrollBarArgs args, ScrollBarVisibility visibility, float minHandleSize) =>
        TryGetBar(Axis.X, thickness, out args, visibility, minHandleSize);

    /// <summary>Dragging the handle scrolls; a press on the track jumps a page towards it.</summary>
    void HandleBarInput(Gui gui, ref ControlCore.ScrollBarArgs args, Interactable track, Interactable handle)
    {
        bool vertical = args.Axis == Axis.Y;
        var drag = default(DragArgs);
        if (handle.OnPointerDown()) Data->DragStartPosition = Data->Position;
        if (handle.OnDrag(ref drag))
        {
            float moved = vertical ? drag.AccumulatedDragDelta.Y : drag.AccumulatedDragDelta.X;
            var position = Data->DragStartPosition;
            if (vertical) position.Y += moved * args.ScrollPerPixel; else position.X += moved * args.ScrollPerPixel;
            SetScrollPosition(position);
        }
        else if (track.OnPointerDown() && !handle.OnHover())
        {
            Vector2 mouse = gui.Input.MousePosition;
            float page = vertical ? ViewSize.Y : ViewSize.X;
            bool before = vertical ? mouse.Y < args.HandleRect.Y : mouse.X < args.HandleRect.X;
            var position = Data->Position;
            if (vertical) position.Y += before ? -page : page; else position.X += before ? -page : page;
            SetScrollPosition(position);
        }
        TryGetBar(args.Axis, vertical ? args.TrackRect.Width : args.TrackRect.Height, out var updated, ScrollBarVisibility.Persistent, vertical ? args.HandleRect.Height : args.HandleRect.Width);
        args.HandleRect = updated.HandleRect;
    }

    public void HandleVerticalScrollBarInput(Gui gui, ref ControlCore.ScrollBarArgs args, Interactable track, Interactable handle) => HandleBarInput(gui, ref args, track, handle);

    public void HandleHorizontalScrollBarInput(Gui gui, ref ControlCore.ScrollBarArgs args, Interactable track, Interactable handle) => HandleBarInput(gui, ref args, track, handle);
}

/// <summary>
/// Building blocks of controls: popups and scroll views.
/// </summary>
public static unsafe class ControlCore
{
    public struct ScrollBarArgs
    {
        public Axis Axis;
        public PgRect TrackRect;
        public PgRect HandleRect;
        /// <summary>Content pixels per pixel of handle movement.</summary>
        public float ScrollPerPixel;
    }

    /// <summary>The popup of this call site: its open state is kept in storage.</summary>
    public static Popup GetPopup(Gui gui)
    {
        ref var data = ref gui.Storage.GetStruct<PopupData>();
        data.Gui = gui;
        return new Popup { DataPtr = (PopupData*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref data) };
    }

    /// <summary>
    /// Makes the entered container a scroll view: its content is moved by the scroll position
    /// and clipped to it, and the wheel over it scrolls (with Shift, sideways).
    /// </summary>
    public static ScrollView SetupScrollView(Gui gui, LayoutNode container, Interactable interactable, ScrollViewArgs args)
    {
        ref var data = ref gui.Storage.GetStruct<ScrollViewData>();
        data.Gui = gui;
        data.Container = container.DataPtr;
        data.Args = args;
        var scrollView = new ScrollView { DataPtr = System.Runtime.CompilerServices.Unsafe.AsPointer(ref data) };
        // Content keeps its place until layout says otherwise: the last pass's position is clamped
        // to the size it left.
        container.DataPtr->ScrollOffset = data.Position;
        if (container.DataPtr->HasPreviousRect) scrollView.SetScrollPosition(data.Position);
        interactable.IgnorePropagation();
        if (interactable.OnScrollY(out float by))
        {
            float step = args.WheelStep > 0 ? args.WheelStep : 40f;
            bool sideways = gui.Input.OnKeyHold(Key.LeftShift) || gui.Input.OnKeyHold(Key.RightShift) || args.VerticalBarVisibility == ScrollBarVisibility.Never;
            var position = data.Position + (sideways ? new Vector2(-by * step, 0) : new Vector2(0, -by * step));
            scrollView.SetScrollPosition(position);
        }
        gui.SetClipRect(container.Rect);
        gui.State.CurrentScrollView = scrollView;
        gui.State.DirtySnapshotFlags |= GuiState.StateProp.ScrollView;
        return scrollView;
    }
}

public static class PopupExtensions
{
    public static Popup GetPopup(this Gui gui) => ControlCore.GetPopup(gui);
}
