using RalnoNia;
using RalnoNia.SDL3;
using SDL;
using static SDL.SDL3;
using static SDL3.SDL;

namespace Torridor.Tests;

/// <summary>
/// The SDL host in a window of SDL's offscreen video driver: no display or GPU needed.
/// </summary>
[Collection("SDL")]
public sealed unsafe class GuiSdlHostTests : IDisposable
{
    private readonly PgSdlHost host;

    public GuiSdlHostTests()
    {
        SDL_SetHint(SDL_HINT_VIDEO_DRIVER, "offscreen");
        host = new PgSdlHost();
        host.CreateWindow("test", 200, 100);
    }

    public void Dispose() => host.Dispose();

    /// <summary>Runs frames until the relay holds no input, as the program's frame scheduler does.</summary>
    private void Frame(Action onGui)
    {
        do host.RunUserFrame(onGui);
        while (host.InputRelay.HasPendingInput());
        host.Present(haveFrame: true);
    }

    /// <summary>
    /// A press and release SDL reports in the window reach the element under them as one click through the
    /// host's input relay, as the program's event loop hands them on; a release off the element is no click.
    /// </summary>
    [Fact]
    public void AnSdlClickReachesTheElementUnderIt()
    {
        int clicks = 0;
        void OnGui()
        {
            if (gui().Node().Width(200).Height(40).GetInteractable().OnClick()) clicks++;
        }
        Frame(OnGui);

        foreach (bool down in new[] { true, false })
        {
            var e = new SDL_Event();
            e.button.type = down ? SDL_EventType.SDL_EVENT_MOUSE_BUTTON_DOWN : SDL_EventType.SDL_EVENT_MOUSE_BUTTON_UP;
            e.button.windowID = SDL_GetWindowID((SDL_Window*)host.Window.Handle);
            e.button.button = 1;
            e.button.down = down;
            (e.button.x, e.button.y) = (30, down ? 39 : 41);
            SDL_PushEvent(&e);
            // Released just below the element, too near to start a drag: not a click.
            while (PollEvent(out var polled)) host.HandleEvent(polled);
            Frame(OnGui);
        }
        Assert.Equal(0, clicks);

        foreach (var type in new[] { SDL_EventType.SDL_EVENT_MOUSE_BUTTON_DOWN, SDL_EventType.SDL_EVENT_MOUSE_BUTTON_UP })
        {
            var e = new SDL_Event();
            e.button.type = type;
            e.button.button = 1;
            e.button.down = type == SDL_EventType.SDL_EVENT_MOUSE_BUTTON_DOWN;
            (e.button.x, e.button.y) = (30, 20);
            SDL_PushEvent(&e);
        }
        while (PollEvent(out var polled)) host.HandleEvent(polled);
        Assert.True(host.InputRelay.HasPendingInput());
        Frame(OnGui);
        Assert.Equal(1, clicks);
    }

    private Gui gui() => host.UserGui;
}
