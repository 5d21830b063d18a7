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
        host.UserGui.Config.DefaultFont = PgFont.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
    }

    public void Dispose() => host.Dispose();

    private void Frame(Action onGui)
    {
        host.RunUserFrame(onGui);
        host.Present(haveFrame: true);
    }

    private PgColor4B PixelAt(int x, int y)
    {
        byte r, g, b, a;
        Assert.True(SDL_ReadSurfacePixel(SDL_GetWindowSurface((SDL_Window*)host.Window.Handle), x, y, &r, &g, &b, &a));
        return new PgColor4B(r, g, b, 255);
    }

    [Fact]
    public void AFrameShowsItsRectTextAndImageInTheWindow()
    {
        var red = new PgColor4B(255, 0, 0, 255);
        // Two pixels: blue, then green.
        var image = PgTexture.Create(2, 1, TextureFormat.Rgba, TextureFiltering.Nearest);
        image.UploadColorsWithRawBytes([0, 0, 255, 255, 0, 255, 0, 255]);
        PgRect box = default, text = default;
        Frame(() =>
        {
            using (gui().Node().Width(150).Height(60).Padding(20).Enter())
            {
                box = gui().CurrentNode.Rect;
                gui().DrawBackgroundRect((PgColor)red);
                text = gui().DrawText("Hello").LayoutNode.Rect;
            }
            gui().DrawSdRect(new PgRect(150, 70, 40, 20), 4f).Texture(image, new SdTextureArgs { Size = new(40, 20) });
        });
        image.Dispose();

        Assert.Equal(new PgRect(0, 0, 150, 60), box);
        Assert.Equal(red, PixelAt(5, 5));
        Assert.Equal(red, PixelAt(145, 55));
        Assert.Equal(new PgColor4B(255, 255, 255, 255), PixelAt(160, 30));
        Assert.Equal((new PgColor4B(0, 0, 255, 255), new PgColor4B(0, 255, 0, 255)), (PixelAt(160, 80), PixelAt(180, 80)));
        int inked = 0;
        for (int y = (int)text.Y; y < (int)text.Bottom; y++)
        for (int x = (int)text.X; x < (int)text.Right; x++)
            if (PixelAt(x, y) != red) inked++;
        Assert.InRange(text.Width, 20, 110);
        Assert.InRange(inked, 20, (int)(text.Width * text.Height) / 2);
    }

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
            (e.button.x, e.button.y) = (30, down ? 20 : 70);
            SDL_PushEvent(&e);
            // Released below the element: not a click yet.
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
