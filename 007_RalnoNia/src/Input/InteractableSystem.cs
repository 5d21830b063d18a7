/*
 * Tracks the interactive elements made during a pass and hands the pointer and keyboard to them at
 * the start of the next pass. Create stores each element in the current arena and copies state
 * from the previous pass's element with the same key, which it finds in an open-addressed table.
 * BeginPass sorts the pass's elements topmost first. It then sets mouse-over, presses, clicks,
 * drags and focus, and passes events up to parent elements. It ends with SwapPass, which keeps
 * those elements alive for one more pass and rebuilds the key table. Init must run before the
 * first Create, and Dispose frees both arenas and all lists.
 */
using System.Numerics;
using RalnoNia.Memory;

namespace RalnoNia.Internal;

/// <summary>
/// The elements of a pass, their hit testing and focus. Elements of the previous pass are kept
/// for one more pass: at the start of a pass they are hit-tested against the pointer as the
/// previous layout left them, and the new elements take over their state by key.
/// </summary>
public unsafe partial struct InteractableSystem
{
    public uint CurrentNotificationGroupIndexPlusOne;
    public ulong FocusedKey;
    public ulong PreviousFocusedKey;
    public FocusReason FocusReason;
    /// <summary>The focus navigation scope that is active (null for the root).</summary>
    public void* ActiveFocusScope;
    /// <summary>Elements on a lower z index take no keys: that of the last pass's topmost element blocking them.</summary>
    public int KeysBlockedBelow;
    /// <summary>
    /// The key that RequestFocusByKey asked to focus, with its reason; Create focuses an element
    /// with this key when it is made. Zero means no request, and Create never gives a key of zero.
    /// </summary>
    ulong pendingFocusKey;
    FocusReason pendingFocusReason;
    /// <summary>
    /// The current arena holds this pass's element data. The previous arena holds the last pass's
    /// data, which previousByKey points into. SwapPass swaps the two and resets the new current
    /// arena.
    /// </summary>
    ScratchArena currentArena, previousArena;
    ArenaList<Ptr<InteractableElementData>> elements;
    /// <summary>
    /// An open-addressed hash table of the last pass's elements, keyed by Key. Its size is a power
    /// of two, and a null slot ends a probe.
    /// </summary>
    ArenaList<Ptr<InteractableElementData>> previousByKey;
    /// <summary>
    /// Filled by AddFocusable during a pass; MoveFocus steps through it in the order elements were
    /// added.
    /// </summary>
    ArenaList<Ptr<InteractableElementData>> focusables;

    /// <summary>Movement in pixels before a press becomes a drag.</summary>
    public const float DragThreshold = 3f;
    /// <summary>
    /// Compared with the difference between gui.Time.Elapsed values, so it is measured in seconds.
    /// </summary>
    const float DoubleClickSeconds = 0.4f;

    public long ElementCount => elements.Count;

    internal void Init(AllocationContext allocationContext)
    {
        currentArena = ScratchArena.Create(allocationContext);
        previousArena = ScratchArena.Create(allocationContext);
    }

    /// <summary>
    /// A new element over the node (its InteractableElement), or over a rect with node null.
    /// </summary>
    internal Interactable Create(Gui gui, LayoutNodeData* node, PgRect rect, int id)
    {
        var data = currentArena.PushStruct(new InteractableElementData());
        data->Gui = gui;
        data->Id = new TagId(id);
        data->LayoutNodePtr = node;
        data->Rect = rect;
        // Creation order within the pass; among elements on the same z index, the later one counts
        // as on top.
        data->Sequence = (int)elements.Count;
        data->ZIndex = gui.State.ZIndex;
        data->StateIndex = gui.State.GetState();
        data->TransformInverse = gui.State.Transform.TransformInverse;
        data->ClipRect = gui.State.ClipArea.ClipRect;
        data->FocusScope = gui.State.CurrentFocusNavigationScope.DataPtr;
        // An element with a node is keyed by the node's key. Without a node, the current data
        // scope is mixed with the element count, so the creation order tells such elements apart.
        ulong parentKey = node != null ? node->Key : (ulong)gui.InternalData.DataScopeSystem.CurrentScope ^ (ulong)elements.Count;
        // Setting the low bit makes every key odd and so never zero; zero can therefore mean "no
        // focus" in FocusedKey and "no request" in pendingFocusKey.
        data->Key = (ulong)HashCode.Combine(parentKey, id, node == null ? rect.GetHashCode() : 0) | 1UL;
        if (node != null)
        {
            // Parent is the nearest ancestor node that has an interactable. It is used to pass
            // events up and to find the focus target on a press.
            for (var up = node->ComputedHierarchy.Parent; up != null; up = up->ComputedHierarchy.Parent)
                if (up->InteractableElement.DataPtr != null) { data->Parent = up->InteractableElement.DataPtr; break; }
            // Only the first element made over a node is stored on that node.
            if (node->InteractableElement.DataPtr == null) node->InteractableElement = new Interactable(gui, data);
        }
        else if (gui.CurrentNode.DataPtr != null)
        {
            // Without a node, the search starts at the current node itself, not at its parent.
            for (var up = gui.CurrentNode.DataPtr; up != null; up = up->ComputedHierarchy.Parent)
                if (up->InteractableElement.DataPtr != null) { data->Parent = up->InteractableElement.DataPtr; break; }
        }
        // State carries over by key. If the last pass had duplicate keys, SwapPass kept only the
        // first of them.
        var previous = FindPrevious(data->Key);
        if (previous != null)
            data->State = previous->State;
        // Disabled mode drops any state carried over.
        if (gui.State.GuiMode == GuiMode.Disabled)
            data->State = default;
        elements.Add(data);
        gui.InternalData.ZIndexNodeSystem.AddInteractable(new Interactable(gui, data));
        if (pendingFocusKey != 0 && pendingFocusKey == data->Key)
            SetFocus(data, pendingFocusReason);
        return new Interactable(gui, data);
    }

    InteractableElementData* FindPrevious(ulong key)
    {
        long count = previousByKey.Count;
        if (count == 0) return null;
        // Linear probing starts at key & (count - 1), because count is a power of two. With 16
        // slots and a key ending in hex 2B, the probe tries slot 11, then 12, and so on.
        for (long i = (long)(key & (ulong)(count - 1)), n = 0; n < count; i = (i + 1) & (count - 1), n++)
        {
            InteractableElementData* e = previousByKey[i];
            // Inserting never leaves gaps in a probe chain, so an empty slot means the key is
            // absent.
            if (e == null) return null;
            if (e->Key == key) return e;
        }
        return null;
    }

    internal void SetFocus(InteractableElementData* element, FocusReason reason)
    {
        FocusedKey = element->Key;
        FocusReason = reason;
        ActiveFocusScope = element->FocusScope;
    }

    internal void AddFocusable(InteractableElementData* element) => focusables.Add(element);

    /// <summary>
    /// Hands out the pointer and keyboard to the previous pass's elements, then makes their
    /// state ready for this pass's elements to take over.
    /// </summary>
    internal void BeginPass(Gui gui)
    {
        bool firstPass = gui.State.IsFirstPassThisFrame();
        ref var mouse = ref gui.InputSystem.Devices.Mouse;
        ref var keyboard = ref gui.InputSystem.Devices.Keyboard;
        // Taken only on the first pass of a frame, so GotFocus fires once for each focus change
        // per frame.
        if (firstPass) PreviousFocusedKey = FocusedKey;

        // Topmost first: by z index, then the later element.
        var order = elements.AsSpan();
        // Sorted in place by descending z index, then by descending Sequence.
        order.Sort((a, b) => a.Value->ZIndex != b.Value->ZIndex ? b.Value->ZIndex.CompareTo(a.Value->ZIndex) : b.Value->Sequence.CompareTo(a.Value->Sequence));
        bool used = false;
        InteractableElementData* topmost = null;
        // Rises to the highest z index among the elements that block keys.
        KeysBlockedBelow = int.MinValue;
        foreach (var ptr in order)
        {
            InteractableElementData* e = ptr;
            ref var s = ref e->State;
            if ((e->PropagationSettings & PropagationSettings.BlockKeysBeneath) != 0) KeysBlockedBelow = Math.Max(KeysBlockedBelow, e->ZIndex);
            // The per-frame values are reset only on the first pass, so later passes in the same
            // frame keep the frame's clicks and presses. Hover, HasFocusWithin and child events
            // are worked out again on every pass.
            if (firstPass)
            {
                s.WasMouseOver = s.MouseOver;
                s.ClickedButtons = s.DownButtons = s.DragEndedButtons = 0;
                s.DragStarted = false;
                s.Events = s.ChildEvents = 0;
            }
            s.Events &= ~(Interactions.Hover | Interactions.HasFocusWithin);
            s.ChildEvents = 0;
            PgRect rect = e->CurrentRect;
            Vector2 local = PgMath.TransformPoint(mouse.Position, in e->TransformInverse);
            // A shape hits where its signed distance is zero or less, measured from the rect's
            // centre in local space. A plain rect must contain the local point, and its clip rect
            // must contain the screen point.
            bool hit = e->Shape != null ? e->Shape->ComputeSd(local - rect.Center) <= 0f
                : rect.Contains(local) && e->ClipRect.Contains(mouse.Position);
            // The first hit takes the pointer. Later hits get it only with
            // SurviveMouseOverPropagation. Elements with AlwaysReceiveMouse get mouse-over without
            // taking the pointer, and they never become topmost.
            bool candidate = hit && (!used || (e->PropagationSettings & PropagationSettings.SurviveMouseOverPropagation) != 0);
            if (candidate && (e->PropagationSettings & PropagationSettings.AlwaysReceiveMouse) == 0)
            {
                if (!used) topmost = e;
                used = true;
            }
            s.MouseOver = candidate;
            if (!firstPass) continue;

            // There are five mouse buttons, with bit b set in each byte mask.
            for (int b = 0; b < 5; b++)
            {
                byte bit = (byte)(1 << b);
                if (candidate && mouse.OnButtonDown(b))
                {
                    s.PressedButtons |= bit;
                    s.DownButtons |= bit;
                    s.PressPosition = mouse.Position;
                    s.LastDragPosition = mouse.Position;
                }
                // A release ends the drag if this button was dragging. Otherwise it is a click
                // only if the pointer is still over the element.
                if ((s.PressedButtons & bit) != 0 && !mouse.OnButtonHold(b))
                {
                    s.PressedButtons &= (byte)~bit;
                    if (s.Dragging && s.DragButton == b)
                    {
                        s.Dragging = false;
                        s.DragEndedButtons |= bit;
                    }
                    else if (candidate)
                    {
                        s.ClickedButtons |= bit;
                        // A left click within 0.4 s of the last left click adds one; clicks at 1.0
                        // s and 1.3 s give a count of 2. Any other button sets the count to 1.
                        s.ClickCount = b == 0 && gui.Time.Elapsed - s.LastClickTime < DoubleClickSeconds ? s.ClickCount + 1 : 1;
                        if (b == 0) s.LastClickTime = gui.Time.Elapsed;
                    }
                }
                // A drag starts once the held pointer is at least 3 px from where it was pressed,
                // and only one drag runs on an element at a time.
                if ((s.PressedButtons & bit) != 0 && !s.Dragging && Vector2.Distance(mouse.Position, s.PressPosition) >= DragThreshold)
                {
                    s.Dragging = true;
                    s.DragStarted = true;
                    s.DragButton = (byte)b;
                }
            }
            if (s.ClickedButtons != 0) s.Events |= Interactions.Click | Interactions.PointerUp;
            if (s.DownButtons != 0) s.Events |= Interactions.PointerDown;
            if (s.DragStarted) s.Events |= Interactions.DragStart;
            if (candidate && mouse.Delta != Vector2.Zero) s.Events |= Interactions.PointerMove;
            if (candidate && mouse.ScrollDelta != Vector2.Zero) s.Events |= Interactions.Scroll;
        }

        if (firstPass)
        {
            // A press focuses the topmost focusable element under the pointer, or clears focus.
            if (mouse.OnButtonDown(0) || mouse.OnButtonDown(1))
            {
                InteractableElementData* target = null;
                // Walks up from the topmost element to the first focusable one. If nothing was
                // hit, or no element up the chain is focusable, focus is cleared.
                for (var e = topmost; e != null && target == null; e = e->Parent)
                    if (e->Focusable) target = e;
                if (target != null) SetFocus(target, target->FocusReason);
                else FocusedKey = 0;
            }
            // Tab repeats while held, and Shift reverses the direction.
            if (keyboard.OnKeyDownWithRepeat(Key.Tab) && focusables.Count > 0)
                MoveFocus(keyboard.OnKeyHold(Key.LeftShift) || keyboard.OnKeyHold(Key.RightShift) ? -1 : 1);
        }

        // This loop runs after focus is settled, so HasFocusWithin and GotFocus reflect this
        // pass's focus.
        foreach (var ptr in order)
        {
            InteractableElementData* e = ptr;
            ref var s = ref e->State;
            if (s.MouseOver) s.Events |= Interactions.Hover;
            if (s.Dragging) s.Events |= Interactions.Drag;
            if (e->Key == FocusedKey)
            {
                s.Events |= Interactions.HasFocusWithin;
                if (firstPass && PreviousFocusedKey != FocusedKey) s.Events |= Interactions.GotFocus;
                if (firstPass && keyboard.AnyKeyDown) s.Events |= Interactions.Keyboard;
            }
        }
        // Events count as child events of every element above.
        foreach (var ptr in order)
        {
            InteractableElementData* e = ptr;
            Interactions events = e->State.Events | e->State.ChildEvents;
            // Each element walks its whole parent chain, so every ancestor ends up with the union
            // of its descendants' events whatever the loop order.
            for (var up = e->Parent; up != null && events != 0; up = up->Parent)
                up->State.ChildEvents |= events;
        }

        SwapPass();
    }

    /// <summary>
    /// The element of the last pass that takes the pointer at the point (screen units) when the
    /// pointer does one of the interactions: the topmost one hit, as a pass hands the pointer out,
    /// passing over elements that always receive the mouse (they hide nothing beneath them).
    /// </summary>
    public bool FindInteractableAtPoint(Vector2 point, Interactions interactions, out Interactable hit)
    {
        // Any other interaction finds no element.
        const Interactions Pointer = Interactions.Hover | Interactions.Click | Interactions.PointerDown | Interactions.PointerUp
            | Interactions.PointerMove | Interactions.DragStart | Interactions.Drag | Interactions.Scroll;
        InteractableElementData* top = null;
        if ((interactions & Pointer) != 0)
        {
            // This list holds the elements made since the last BeginPass.
            foreach (var ptr in elements.AsSpan())
            {
                InteractableElementData* e = ptr;
                if ((e->PropagationSettings & PropagationSettings.AlwaysReceiveMouse) != 0) continue;
                // Skips anything below the best so far. Same-z elements with a later Sequence
                // replace it, which matches the topmost-first order of BeginPass.
                if (top != null && (e->ZIndex < top->ZIndex || (e->ZIndex == top->ZIndex && e->Sequence < top->Sequence))) continue;
                PgRect rect = e->CurrentRect;
                Vector2 local = PgMath.TransformPoint(point, in e->TransformInverse);
                if (e->Shape != null ? e->Shape->ComputeSd(local - rect.Center) <= 0f : rect.Contains(local) && e->ClipRect.Contains(point))
                    top = e;
            }
        }
        hit = top != null ? top->Self : default;
        return top != null;
    }

    /// <summary>Moves focus to the next (or previous) focusable element of the last pass.</summary>
    void MoveFocus(int step)
    {
        long count = focusables.Count;
        // If FocusedKey appears more than once, the last match wins.
        long index = -1;
        for (long i = 0; i < count; i++)
            if (focusables[i].Value->Key == FocusedKey) index = i;
        // Wraps around in both directions: with a count of 3, index 0 and step -1 give ((-1 % 3) +
        // 3) % 3 = 2. With no focused element, a forward step takes the first and a backward step
        // takes the last.
        long next = index < 0 ? (step > 0 ? 0 : count - 1) : ((index + step) % count + count) % count;
        SetFocus(focusables[next], FocusReason.TabNavigation);
    }

    void SwapPass()
    {
        (currentArena, previousArena) = (previousArena, currentArena);
        currentArena.Reset();
        // The table size is the smallest power of two of at least 16 and at least twice the
        // element count, so it stays at most half full and every probe meets a null slot. For
        // example, 20 elements give 64 slots.
        long slots = 16;
        while (slots < elements.Count * 2) slots *= 2;
        previousByKey.Clear();
        previousByKey.Reserve(slots);
        // The count is set directly and then zeroed, so every slot starts as null.
        previousByKey.Count = slots;
        previousByKey.AsSpan().Clear();
        for (long n = 0; n < elements.Count; n++)
        {
            InteractableElementData* e = elements[n];
            long i = (long)(e->Key & (ulong)(slots - 1));
            // Stops on a matching key, so for duplicate keys only the first element is kept.
            while (previousByKey[i].Value != null && previousByKey[i].Value->Key != e->Key)
                i = (i + 1) & (slots - 1);
            if (previousByKey[i].Value == null) previousByKey[i] = e;
        }
        // Cleared after the table is built, since the table still points at those elements. Create
        // refills the list.
        elements.Clear();
        focusables.Clear();
    }

    /// <summary>The focus requested by key for an element made later (see TryGetFocusedElement).</summary>
    internal void RequestFocusByKey(ulong key, FocusReason reason)
    {
        pendingFocusKey = key;
        pendingFocusReason = reason;
    }

    internal InteractableElementData* FindCurrent(ulong key)
    {
        // Searches this pass's elements newest first, then the last pass's table.
        for (long i = elements.Count - 1; i >= 0; i--)
            if (elements[i].Value->Key == key) return elements[i];
        return FindPrevious(key);
    }

    internal void Dispose()
    {
        currentArena.Dispose();
        previousArena.Dispose();
        elements.Dispose();
        previousByKey.Dispose();
        focusables.Dispose();
    }
}
