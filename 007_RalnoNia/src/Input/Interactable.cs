using System.Numerics;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

/// <summary>
/// What an element asked about this pass: a host may skip a frame whose pointer move changes
/// nothing an element asked for.
/// </summary>
[Flags]
public enum InteractionFlags : uint
{
    None = 0,
    MouseOver = 1 << 0,
    MouseEntered = 1 << 1,
    MouseExited = 1 << 2,
    MouseDown = 1 << 3,
    MouseInteractedLeft = 1 << 4,
    MouseInteractedRight = 1 << 5,
    MouseInteractedMiddle = 1 << 6,
    MouseDeltaPosition = 1 << 7,
    MouseDeltaScroll = 1 << 8,
    Keyboard = 1 << 9,
}

/// <summary>
/// How an element takes part in handing out the pointer. By default the topmost element under
/// the pointer takes it and those beneath get nothing.
/// </summary>
[Flags]
public enum PropagationSettings
{
    None = 0,
    /// <summary>Takes the pointer even when an element above has taken it.</summary>
    SurviveMouseOverPropagation = 1,
    /// <summary>Takes the pointer without keeping it from the elements beneath.</summary>
    AlwaysReceiveMouse = 2,
    /// <summary>Keeps the keys, too, from the elements beneath it (on a lower z index), from the next pass on.</summary>
    BlockKeysBeneath = 4,
}

/// <summary>
/// Which focused element a key goes to: Default, only the focused element; the others, also an
/// element that holds the focused one.
/// </summary>
public enum KeyPropagationSettings
{
    Default,
    Enable,
    WhenBoxing,
    All,
}

/// <summary>
/// What happened to an element, or to an element inside it (OnChildAny), this frame.
/// </summary>
[Flags]
public enum Interactions
{
    None = 0,
    Hover = 1 << 0,
    Click = 1 << 1,
    PointerDown = 1 << 2,
    PointerUp = 1 << 3,
    PointerMove = 1 << 4,
    DragStart = 1 << 5,
    Drag = 1 << 6,
    GotFocus = 1 << 7,
    HasFocusWithin = 1 << 8,
    Keyboard = 1 << 9,
    Scroll = 1 << 10,
    TextInput = 1 << 11,
    All = (1 << 12) - 1,
    IsHover = Hover,
    MouseClick = Click,
    Button = Click,
    Interact = Click,
    Pressed = PointerDown,
    RequestFocusOnClick = PointerDown,
    Focus = HasFocusWithin,
    GotKeyboard = Keyboard,
    FocusableChildActivity = GotFocus | PointerDown | Keyboard,
}

public enum FocusReason
{
    Undefined,
    Mouse,
    Pressed,
    TabNavigation,
    Script,
    Force,
}

public enum FocusDirection { Left, Right, Up, Down }

/// <summary>
/// A drag in progress: positions in the element's local space.
/// </summary>
public struct DragArgs
{
    public Vector2 DragStartPosition;
    public Vector2 CurrentDragPosition;
    /// <summary>The move since the last frame.</summary>
    public Vector2 DragDelta;
    /// <summary>The move since the drag started.</summary>
    public Vector2 AccumulatedDragDelta;
}

/// <summary>
/// What an element keeps from one pass to the next. The events are those of the current frame;
/// they are handed out in the frame's first pass only, so an action runs once a frame.
/// </summary>
public struct InteractableState
{
    public bool MouseOver;
    public bool WasMouseOver;
    public byte PressedButtons;
    public byte ClickedButtons;
    public byte DownButtons;
    public byte DragEndedButtons;
    public bool Dragging;
    public bool DragStarted;
    public byte DragButton;
    public Vector2 PressPosition;
    public Vector2 LastDragPosition;
    public int ClickCount;
    public float LastClickTime;
    public Interactions Events;
    public Interactions ChildEvents;
}

/// <summary>
/// One interactable element of a pass, over a layout node's rect or a rect of its own.
/// </summary>
public unsafe struct InteractableElementData
{
    public Gui Gui;
    public TagId Id;
    public ulong Key;
    public int Sequence;
    public int ZIndex;
    public int StateIndex;
    public LayoutNodeData* LayoutNodePtr;
    public PgRect Rect;
    public SdShapeData* Shape;
    public Matrix4x4 TransformInverse;
    public PgRect ClipRect;
    public InteractableElementData* Parent;
    public InteractionFlags RequestFlags;
    public PropagationSettings PropagationSettings;
    public bool Focusable;
    public FocusReason FocusReason;
    public void* FocusScope;
    public InteractableState State;

    public Interactable Self => new(Gui, (InteractableElementData*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this));

    public PgRect CurrentRect => LayoutNodePtr != null ? LayoutNodePtr->Rect : Rect;
}

/// <summary>
/// A handle on an interactable element: queries about what the pointer and keyboard did to it.
/// </summary>
public unsafe partial struct Interactable
{
    public Gui Gui;
    public InteractableElementData* DataPtr;

    public Interactable(Gui gui, InteractableElementData* dataPtr)
    {
        Gui = gui;
        DataPtr = dataPtr;
    }

    public TagId Id => DataPtr->Id;

    ref InteractableSystem System => ref Gui.InternalData.InteractableSystem;
    ref InteractableState S => ref DataPtr->State;
    bool EventsServed => Gui.State.IsFirstPassThisFrame();

    Interactable Ask(InteractionFlags flags)
    {
        DataPtr->RequestFlags |= flags;
        return this;
    }

    static InteractionFlags ButtonFlag(MouseButtons button) => button switch
    {
        MouseButtons.Right => InteractionFlags.MouseInteractedRight,
        MouseButtons.Middle => InteractionFlags.MouseInteractedMiddle,
        _ => InteractionFlags.MouseInteractedLeft,
    };

    static byte Bit(MouseButtons button) => (byte)(1 << (int)button);

    public bool OnHover()
    {
        Ask(InteractionFlags.MouseOver);
        return S.MouseOver;
    }

    public bool OnPointerEnter()
    {
        Ask(InteractionFlags.MouseEntered);
        return S.MouseOver && !S.WasMouseOver;
    }

    public bool OnPointerExit()
    {
        Ask(InteractionFlags.MouseExited);
        return !S.MouseOver && S.WasMouseOver;
    }

    public bool OnClick(MouseButtons button = MouseButtons.Left)
    {
        Ask(ButtonFlag(button));
        return EventsServed && (S.ClickedButtons & Bit(button)) != 0;
    }

    /// <summary>A click that is the clickCount-th in a row (2 for a double click).</summary>
    public bool OnClick(int clickCount, MouseButtons button = MouseButtons.Left) => OnClick(button) && S.ClickCount == clickCount;

    public bool OnContextClick() => OnClick(MouseButtons.Right);

    /// <summary>A click, or Enter or Space while focused.</summary>
    public bool OnInteract() => OnClick() || OnKeyDown(Key.Enter) || OnKeyDown(Key.Space);

    public bool OnPointerDown(MouseButtons button = MouseButtons.Left)
    {
        Ask(InteractionFlags.MouseDown);
        return EventsServed && (S.DownButtons & Bit(button)) != 0;
    }

    /// <summary>While the button pressed on the element is held.</summary>
    public bool OnHold(MouseButtons button = MouseButtons.Left)
    {
        Ask(InteractionFlags.MouseDown);
        return (S.PressedButtons & Bit(button)) != 0;
    }

    public bool IsDragging() => S.Dragging;

    public bool OnDragStart(MouseButtons button = MouseButtons.Left)
    {
        Ask(InteractionFlags.MouseDeltaPosition);
        return EventsServed && S.DragStarted && S.DragButton == (byte)button;
    }

    /// <summary>While the element is dragged with the button; args has the positions.</summary>
    public bool OnDrag(ref DragArgs args, MouseButtons button = MouseButtons.Left)
    {
        Ask(InteractionFlags.MouseDeltaPosition);
        if (!S.Dragging || S.DragButton != (byte)button) return false;
        Vector2 position = Gui.Input.MousePosition;
        args.DragStartPosition = PgMath.TransformPoint(S.PressPosition, in DataPtr->TransformInverse);
        args.CurrentDragPosition = position;
        args.AccumulatedDragDelta = position - args.DragStartPosition;
        args.DragDelta = EventsServed ? Gui.Input.MouseDelta : Vector2.Zero;
        return true;
    }

    /// <summary>While the element is dragged with the button.</summary>
    public bool OnDrag(MouseButtons button = MouseButtons.Left)
    {
        var args = default(DragArgs);
        return OnDrag(ref args, button);
    }

    public bool OnDragEnd(MouseButtons button = MouseButtons.Left)
    {
        Ask(InteractionFlags.MouseDeltaPosition);
        return EventsServed && (S.DragEndedButtons & Bit(button)) != 0;
    }

    /// <summary>The wheel's vertical move while the pointer is over the element.</summary>
    public bool OnScrollY(out float by)
    {
        Ask(InteractionFlags.MouseDeltaScroll);
        by = S.MouseOver && EventsServed ? Gui.Input.ScrollDelta.Y : 0f;
        return by != 0f;
    }

    public bool OnAny(Interactions interactions) => (Current & interactions) != 0;

    /// <summary>Whether an element inside this one (by layout or SetParent) had any of them.</summary>
    public bool OnChildAny(Interactions interactions)
    {
        Ask(InteractionFlags.MouseOver | InteractionFlags.MouseDown);
        Interactions events = S.ChildEvents;
        if (!EventsServed) events &= Interactions.Hover | Interactions.Drag | Interactions.HasFocusWithin;
        return (events & interactions) != 0;
    }

    Interactions Current
    {
        get
        {
            Ask(InteractionFlags.MouseOver | InteractionFlags.MouseDown);
            Interactions events = S.Events;
            if (!EventsServed) events &= Interactions.Hover | Interactions.Drag | Interactions.HasFocusWithin;
            return events;
        }
    }

    public bool HasFocus() => DataPtr->Key != 0 && System.FocusedKey == DataPtr->Key;

    public bool OnGainedFocus() => HasFocus() && EventsServed && System.PreviousFocusedKey != DataPtr->Key;

    public bool OnLostFocus() => !HasFocus() && EventsServed && System.PreviousFocusedKey == DataPtr->Key && System.PreviousFocusedKey != 0;

    public void RemoveFocus()
    {
        if (HasFocus()) System.FocusedKey = 0;
    }

    public void RequestFocus(FocusReason reason = FocusReason.Script)
    {
        System.SetFocus(DataPtr, reason);
    }

    /// <summary>
    /// The element can hold focus: a press on it or Tab focuses it, whatever it takes the focus
    /// for (focusOn: the keys, typed text, a click).
    /// </summary>
    public Interactable MakeFocusable(Interactions focusOn = Interactions.None, FocusReason reason = FocusReason.Mouse)
    {
        DataPtr->Focusable = true;
        DataPtr->FocusReason = reason;
        System.AddFocusable(DataPtr);
        return this;
    }

    public bool OnKeyDown(Key key, KeyPropagationSettings settings = KeyPropagationSettings.Default) =>
        ReceivesKeys(settings) && Gui.Input.OnKeyDown(key);

    public bool OnKeyDownWithRepeat(Key key, KeyPropagationSettings settings = KeyPropagationSettings.Default) =>
        ReceivesKeys(settings) && Gui.Input.OnKeyDownWithRepeat(key);

    bool ReceivesKeys(KeyPropagationSettings settings)
    {
        Ask(InteractionFlags.Keyboard);
        if (!EventsServed || Gui.State.GuiMode == GuiMode.Disabled || DataPtr->ZIndex < System.KeysBlockedBelow) return false;
        if (HasFocus()) return true;
        return settings != KeyPropagationSettings.Default && (S.ChildEvents & Interactions.HasFocusWithin) != 0;
    }

    /// <summary>Events of this element also count as the parent's child events.</summary>
    public Interactable SetParent(Interactable parent)
    {
        DataPtr->Parent = parent.DataPtr;
        return this;
    }

    /// <summary>Takes the pointer without keeping it from the elements beneath.</summary>
    public Interactable PassThroughPropagation()
    {
        DataPtr->PropagationSettings |= PropagationSettings.AlwaysReceiveMouse;
        return this;
    }

    /// <summary>Takes the pointer even over elements above it, such as its children.</summary>
    public Interactable IgnorePropagation()
    {
        DataPtr->PropagationSettings |= PropagationSettings.SurviveMouseOverPropagation;
        return this;
    }

    /// <summary>Keeps the pointer from the elements beneath (the default for an element).</summary>
    public Interactable PreventInputPropagation()
    {
        DataPtr->PropagationSettings &= ~PropagationSettings.AlwaysReceiveMouse;
        return this;
    }

    /// <summary>Keeps the keys, too, from the elements beneath it, such as a focused one behind a popup.</summary>
    public Interactable PreventKeyPropagation()
    {
        DataPtr->PropagationSettings |= PropagationSettings.BlockKeysBeneath;
        return this;
    }

    /// <summary>Hit-tests against the shape (centred on the rect) instead of the rect.</summary>
    public Interactable SetShape(SdShape shape)
    {
        DataPtr->Shape = shape.Data;
        return this;
    }
}

/// <summary>
/// Focus navigation scopes: the one that holds the focused element is active.
/// </summary>
public unsafe partial struct FocusNavigationScope
{
    public bool IsActive() => Gui.InternalData.InteractableSystem.ActiveFocusScope == DataPtr;

    public void SetActive() => Gui.InternalData.InteractableSystem.ActiveFocusScope = DataPtr;
}

public static unsafe class InteractableExtensions
{
    public static Interactable GetInteractable(this LayoutNode node) => node.GetInteractable(0);

    public static Interactable GetInteractable(this LayoutNode node, int id)
    {
        var gui = node.DataPtr->System->Gui;
        if (id == 0 && node.DataPtr->InteractableElement.DataPtr != null)
            return node.DataPtr->InteractableElement;
        return gui.InternalData.InteractableSystem.Create(gui, node.DataPtr, default, id);
    }

    public static Interactable GetInteractable(this LayoutNode node, string id) => node.GetInteractable(TagId.FromString(id).Id);
    public static Interactable GetInteractable(this LayoutNode node, TagId id) => node.GetInteractable(id.Id);

    public static Interactable GetInteractable(this Gui gui) => gui.CurrentNode.GetInteractable();
    public static Interactable GetInteractable(this Gui gui, LayoutNode node) => node.GetInteractable();

    /// <summary>An element over a rect of its own, in the current space.</summary>
    public static Interactable GetInteractable(this Gui gui, PgRect rect, int id = 0) =>
        gui.InternalData.InteractableSystem.Create(gui, null, rect, id);

    public static LayoutNode PreventInputPropagation(this LayoutNode node)
    {
        node.GetInteractable().PreventInputPropagation();
        return node;
    }
}

public static unsafe class InteractableElementUtils
{
    public static Interactable GetInteractable(Gui gui, LayoutNode node, string id) => node.GetInteractable(id);

    public static Interactable PassThroughPropagation(Interactable interactable) => interactable.PassThroughPropagation();

    public static Interactable IgnorePropagation(Interactable interactable) => interactable.IgnorePropagation();

    /// <summary>The element that holds focus, as this or the last pass made it.</summary>
    public static bool TryGetFocusedElement(Gui gui, ref Interactable element)
    {
        ref var system = ref gui.InternalData.InteractableSystem;
        if (system.FocusedKey == 0) return false;
        var data = system.FindCurrent(system.FocusedKey);
        if (data == null) return false;
        element = new Interactable(gui, data);
        return true;
    }
}
