using System.Numerics;
using RalnoNia;

namespace Torridor.Tests;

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
                    var button = gui.CurrentNode.GetInteractable().MakeFocusable();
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
}
