using System.Numerics;
using RalnoNia;

namespace Torridor.Tests;

/// <summary>Input applied to a headless GUI's frames reaching the elements, popups and drags it is meant for.</summary>
public sealed class GuiInputTests : IDisposable
{
    private readonly Gui gui = Gui.Create();

    public GuiInputTests()
    {
        gui.Rect = new PgRect(0, 0, 400, 300);
    }

    public void Dispose() => gui.Dispose();

    private void Send(params InputEvent[] events)
    {
        foreach (var e in events)
            gui.InputSystem.Devices.Apply(e);
    }

    /// <summary>A click goes once to the topmost element under it, however many passes the frame runs, and focuses it;
    /// a press on nothing focusable takes the focus away and Tab brings it back.</summary>
    [Fact]
    public void AClickGoesToTheTopmostElementOnceAndFocusesIt()
    {
        int clicks = 0, coverClicks = 0, underClicks = 0;
        bool morePasses = false, rowHovered = false, buttonFocused = false, rowSawChildHover = false;
        void Frame() => gui.RunFrame(0.016, () =>
        {
            using (gui.Node().Width(200).Height(40).FlowX().Enter())
            {
                var row = gui.CurrentNode.GetInteractable();
                rowHovered = row.OnHover();
                rowSawChildHover = row.OnChildAny(Interactions.Hover);
                using (gui.Node(100, 30).Enter())
                {
                    // Focusable for the keys, as a number field or a drop-down is: a press focuses it.
                    var button = gui.CurrentNode.GetInteractable().MakeFocusable(Interactions.Keyboard);
                    if (button.OnClick()) clicks++;
                    if (morePasses) gui.RequestPass("test");
                    buttonFocused = button.HasFocus();
                }
            }
            // A higher level over the lower half of the screen takes what is under it.
            var under = gui.GetInteractable(new PgRect(0, 200, 100, 50));
            if (under.OnClick()) underClicks++;
            using (gui.EnterStateScope())
            {
                gui.SetZIndex(10);
                if (gui.GetInteractable(new PgRect(0, 150, 200, 100)).OnClick()) coverClicks++;
            }
        });

        Frame();
        Send(InputEvent.CreateSetCursorPosition(new Vector2(10, 10)), InputEvent.CreateMouseButtonDown(MouseButtons.Left));
        Frame();
        Assert.Equal(0, clicks);
        Assert.False(rowHovered);
        Assert.True(rowSawChildHover);
        Assert.True(buttonFocused);
        Send(InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        // More passes in the frame must not hand the click out again.
        morePasses = true;
        Frame();
        morePasses = false;
        Assert.Equal(1, clicks);

        Send(InputEvent.CreateSetCursorPosition(new Vector2(50, 220)), InputEvent.CreateMouseButtonDown(MouseButtons.Left),
            InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Frame();
        Assert.Equal((1, 0), (coverClicks, underClicks));
        // A press on nothing focusable takes focus away.
        Assert.False(buttonFocused);

        Send(InputEvent.CreateKeyDown(Key.Tab));
        Frame();
        Assert.True(buttonFocused);
    }

    /// <summary>A focused field keeps its focus when a note drawn before it, in a data scope of its own, goes away.</summary>
    [Fact]
    public void AFieldKeepsItsFocusWhenANoteBeforeItGoesAway()
    {
        bool note = true, focused = false;
        void Frame() => gui.RunFrame(0.016, () =>
        {
            using (gui.EnterDataScope("note"))
                if (note) gui.Node(100, 20);
            using (gui.Node(100, 20).Enter())
                focused = gui.CurrentNode.GetInteractable().MakeFocusable(Interactions.Keyboard).HasFocus();
        });
        Frame();
        Send(InputEvent.CreateSetCursorPosition(new Vector2(10, 30)), InputEvent.CreateMouseButtonDown(MouseButtons.Left));
        Frame();
        Assert.True(focused);
        note = false;
        Send(InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Frame();
        Assert.True(focused);
    }

    /// <summary>
    /// Keys a host queued before one frame reach the frames in order: a chord sees its modifier
    /// held, each of two presses of one key counts once, and the frame ends on a pass that shows
    /// what the key changed.
    /// </summary>
    [Fact]
    public void KeysQueuedBeforeOneFrameAreEachSeenOnce()
    {
        var relay = new InputRelay();
        foreach (var (key, down) in new[] { (Key.LeftCtrl, true), (Key.P, true), (Key.P, false), (Key.LeftCtrl, false),
                     (Key.Backspace, true), (Key.Backspace, false), (Key.Backspace, true), (Key.Backspace, false) })
            relay.Enqueue(down ? InputEvent.CreateKeyDown(key) : InputEvent.CreateKeyUp(key));
        int chords = 0, backspaces = 0, shown = -1;
        while (relay.HasPendingInput())
        {
            relay.ApplyFrame(ref gui.InputSystem.Devices);
            gui.RunFrame(0.016, () =>
            {
                shown = chords + backspaces;
                if (gui.Input.OnKeyHold(Key.LeftCtrl) && gui.Input.OnKeyDown(Key.P)) chords++;
                if (gui.Input.OnKeyDown(Key.Backspace)) backspaces++;
            });
            Assert.Equal(chords + backspaces, shown);
        }
        Assert.Equal((1, 2), (chords, backspaces));
    }

    /// <summary>A press followed by pointer moves and a release queued before one frame is seen where it happened:
    /// the element under the press takes it, not the one the pointer ended on, and drags it to where the release was;
    /// and a press made as the pointer comes onto an element shown only while hovered goes to that element.</summary>
    [Fact]
    public void APressIsSeenWhereItHappenedThoughMovesComeWithItBeforeAFrame()
    {
        var relay = new InputRelay();
        int leftPresses = 0, rightPresses = 0, boxClicks = 0;
        Vector2? dropped = null;
        void Frame() => gui.RunFrame(0.016, () =>
        {
            var left = gui.GetInteractable(new PgRect(0, 0, 100, 50));
            if (left.OnPointerDown()) leftPresses++;
            if (left.OnDragEnd()) dropped = gui.Input.MousePosition;
            var right = new PgRect(200, 0, 100, 50);
            if (gui.GetInteractable(right).OnPointerDown()) rightPresses++;
            // Over the right element, while the pointer is there.
            if (right.Contains(gui.Input.MousePosition) && gui.GetInteractable(new PgRect(240, 20, 20, 20)).OnClick()) boxClicks++;
        });
        void Send(params InputEvent[] events)
        {
            foreach (var e in events) relay.Enqueue(e);
            while (relay.HasPendingInput())
            {
                relay.ApplyFrame(ref gui.InputSystem.Devices);
                Frame();
            }
        }
        Frame();
        Send(InputEvent.CreateSetCursorPosition(new Vector2(10, 10)), InputEvent.CreateMouseButtonDown(MouseButtons.Left),
            InputEvent.CreateSetCursorPosition(new Vector2(150, 10)), InputEvent.CreateSetCursorPosition(new Vector2(250, 10)),
            InputEvent.CreateMouseButtonUp(MouseButtons.Left), InputEvent.CreateSetCursorPosition(new Vector2(150, 10)));
        Assert.Equal((1, 0, new Vector2(250, 10)), (leftPresses, rightPresses, dropped));
        Send(InputEvent.CreateSetCursorPosition(new Vector2(250, 30)), InputEvent.CreateMouseButtonDown(MouseButtons.Left));
        Send(InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Assert.Equal((1, 0, 1), (leftPresses, rightPresses, boxClicks));
    }

    /// <summary>A scroll view clips its content to itself and scrolls it, stopping at its end.</summary>
    [Fact]
    public void AScrollViewClipsAndScrollsItsContentWithinIt()
    {
        var rows = new LayoutNode[5];
        PgRect clip = default;
        void Frame() => gui.RunFrame(0.016, () =>
        {
            var container = gui.Node().Width(100).Height(100);
            var actable = gui.GetInteractable(container);
            using (container.Enter())
            {
                ControlCore.SetupScrollView(gui, container, actable, ScrollViewArgs.Vertical());
                for (int i = 0; i < rows.Length; i++)
                    rows[i] = gui.Node(100, 50);
                gui.DrawRect(new PgRect(0, 0, 10, 10), PgColor.Black);
                clip = gui.CurrentUiMesh.Commands.Last.ClipRect;
            }
        });

        Frame();
        Assert.Equal(new PgRect(0, 50, 100, 50), rows[1].Rect);
        Assert.Equal(new PgRect(0, 0, 100, 100), clip);
        Send(InputEvent.CreateSetCursorPosition(new Vector2(50, 50)), InputEvent.CreateScroll(new Vector2(0, -1)));
        Frame();
        Assert.Equal(new PgRect(0, 10, 100, 50), rows[1].Rect);
        // Past the end, the content stops with its last row at the bottom.
        Send(InputEvent.CreateScroll(new Vector2(0, -10)));
        Frame();
        Assert.Equal(new PgRect(0, 50, 100, 50), rows[4].Rect);
    }

    /// <summary>An open popup, entered from a modal level, is drawn and takes the input above it; a press outside it
    /// closes it.</summary>
    [Fact]
    public void AnOpenPopupTakesTheInputOverItAndAPressOutsideClosesIt()
    {
        int behindClicks = 0, popupClicks = 0, contentZ = 0;
        bool open = false, focusScopeActive = false;
        void Frame(bool openIt = false) => gui.RunFrame(0.016, () =>
        {
            // As a modal dialog's: a high level and a blocker over the screen, then the popup entered from it.
            gui.SetZIndex(100_000);
            if (gui.Node().Width(400).Height(300).GetInteractable().OnClick()) behindClicks++;
            var popup = gui.GetPopup();
            if (openIt) popup.Open();
            open = popup.IsOpen();
            if (!open) return;
            using var scope = popup.Enter(PopupPlacement.AtPoint(new Vector2(100, 100)), Size.Pixels(80), Size.Pixels(60));
            focusScopeActive = gui.State.CurrentFocusNavigationScope.IsActive();
            contentZ = gui.State.ZIndex;
            if (gui.Node(40, 20).GetInteractable().OnClick()) popupClicks++;
        });

        Frame(openIt: true);
        // A popup just opened is the active focus scope, so its content may ask for the focus.
        Assert.True(focusScopeActive);
        Frame();
        Send(InputEvent.CreateSetCursorPosition(new Vector2(110, 105)), InputEvent.CreateMouseButtonDown(MouseButtons.Left),
            InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Frame();
        Assert.Equal((1, 0, true), (popupClicks, behindClicks, open));
        Assert.True(contentZ > 100_000);
        // Over the popup but beside its button: the popup still keeps it from what is behind.
        Send(InputEvent.CreateSetCursorPosition(new Vector2(170, 150)), InputEvent.CreateMouseButtonDown(MouseButtons.Left),
            InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Frame();
        Assert.Equal((1, 0, true), (popupClicks, behindClicks, open));
        Send(InputEvent.CreateSetCursorPosition(new Vector2(300, 250)), InputEvent.CreateMouseButtonDown(MouseButtons.Left),
            InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Frame();
        Frame();
        Assert.Equal((1, 1, false), (popupClicks, behindClicks, open));
    }

    /// <summary>A pick in a drop-down opened inside a dialog closes the drop-down, not the dialog.</summary>
    [Fact]
    public void APickInAPopupInsideAnotherLeavesTheOuterOneOpen()
    {
        bool dialogOpen = false, listOpen = false;
        void Frame(bool open = false) => gui.RunFrame(0.016, () =>
        {
            var dialog = gui.GetPopup();
            if (open) dialog.Open();
            dialogOpen = dialog.IsOpen();
            if (!dialogOpen) return;
            using var dialogScope = dialog.Enter(PopupPlacement.AtPoint(new Vector2(50, 50)), Size.Pixels(200), Size.Pixels(60));
            var box = gui.Node(100, 20);
            var list = gui.GetPopup();
            if (open) list.Open();
            listOpen = list.IsOpen();
            if (!listOpen) return;
            // The list hangs below the dialog, outside it.
            using var listScope = list.Enter(PopupPlacement.Below(box).Offset(0, 60), Size.Pixels(100), Size.Pixels(40));
            if (gui.Node(100, 20).GetInteractable().OnClick()) list.Close();
        });

        Frame(open: true);
        Frame();
        Send(InputEvent.CreateSetCursorPosition(new Vector2(60, 135)), InputEvent.CreateMouseButtonDown(MouseButtons.Left),
            InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Frame();
        Frame();
        Assert.Equal((false, true), (listOpen, dialogOpen));
    }

    /// <summary>A dragged payload is accepted by the element under the pointer where the button is released.</summary>
    [Fact]
    public void ADraggedPayloadIsAcceptedWhereTheButtonIsReleased()
    {
        int accepted = -1;
        void Frame() => gui.RunFrame(0.016, () =>
        {
            var drag = default(DragArgs);
            if (gui.Node(100, 50).GetInteractable().OnDrag(ref drag))
                gui.DragAndDrop.SetPayload("row", 7);
            int payload = 0;
            if (gui.Node(100, 50).GetInteractable().OnHover() && gui.DragAndDrop.PeekPayloadData("row", ref payload) &&
                gui.DragAndDrop.AcceptPayload<int>("row"))
            {
                accepted = payload;
                gui.DragAndDrop.DropPayload<int>();
            }
        });

        Frame();
        Send(InputEvent.CreateSetCursorPosition(new Vector2(10, 10)), InputEvent.CreateMouseButtonDown(MouseButtons.Left));
        Frame();
        Send(InputEvent.CreateSetCursorPosition(new Vector2(10, 70)));
        Frame();
        Assert.True(gui.DragAndDrop.HasActivePayload<int>("row"));
        Assert.Equal(-1, accepted);
        Send(InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        Frame();
        Assert.Equal(7, accepted);
        Assert.False(gui.DragAndDrop.HasActivePayload());
    }

    /// <summary>A host finds the element that takes the pointer at a point, past one that lets it through.</summary>
    [Fact]
    public unsafe void AHostFindsTheElementThatTakesThePointerAtAPoint()
    {
        Interactable row = default, button = default;
        gui.RunFrame(0.016, () =>
        {
            using (gui.Node().Width(200).Height(40).FlowX().Enter())
            {
                row = gui.CurrentNode.GetInteractable();
                button = gui.Node(100, 30).GetInteractable();
            }
            // Over everything, but letting the pointer through.
            gui.GetInteractable(new PgRect(0, 0, 400, 300)).PassThroughPropagation();
        });

        const Interactions Press = Interactions.PointerDown | Interactions.PointerUp;
        ref var system = ref gui.InternalData.InteractableSystem;
        Assert.True(system.FindInteractableAtPoint(new Vector2(10, 10), Press, out var hit));
        Assert.True(button.DataPtr == hit.DataPtr);
        Assert.True(system.FindInteractableAtPoint(new Vector2(150, 10), Press, out hit));
        Assert.True(row.DataPtr == hit.DataPtr);
        Assert.False(system.FindInteractableAtPoint(new Vector2(10, 100), Press, out _));
        Assert.False(system.FindInteractableAtPoint(new Vector2(10, 10), Interactions.Keyboard, out _));
    }
}
