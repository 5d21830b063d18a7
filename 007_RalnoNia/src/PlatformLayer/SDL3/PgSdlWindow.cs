using System.Numerics;
using SDL;
using static SDL.SDL3;

namespace RalnoNia.SDL3;

/// <summary>
/// An SDL window and what draws into it: the renderer stand-in over SDL's software renderer.
/// Handle is the SDL_Window*, as the SDL calls take it.
/// </summary>
public sealed unsafe class PgSdlWindow : IDisposable
{
    public nint Handle { get; private set; }
    internal readonly PgSoftwareRenderer Renderer;

    internal PgSdlWindow(string title, int width, int height)
    {
        // High pixel density: on displays that scale, the window gets its full pixel count and the
        // host scales the GUI by the display scale.
        var window = SDL_CreateWindow(title, width, height, SDL_WindowFlags.SDL_WINDOW_RESIZABLE | SDL_WindowFlags.SDL_WINDOW_HIGH_PIXEL_DENSITY);
        if (window == null) throw new InvalidOperationException($"SDL could not create a window: {SDL_GetError()}");
        Handle = (nint)window;
        Renderer = new PgSoftwareRenderer(window);
        // Typed characters arrive as text events only while text input is on.
        SDL_StartTextInput(window);
    }

    internal SDL_Window* Window => (SDL_Window*)Handle;

    /// <summary>Window coordinates (as mouse events give them) to pixels.</summary>
    public float PixelDensity => SDL_GetWindowPixelDensity(Window);

    /// <summary>The display's scale for this window: pixel density times the display's content scale.</summary>
    public float DisplayScale => SDL_GetWindowDisplayScale(Window) is > 0 and var scale ? scale : 1f;

    public Vector2 PixelSize
    {
        get
        {
            int w, h;
            SDL_GetWindowSizeInPixels(Window, &w, &h);
            return new Vector2(w, h);
        }
    }

    /// <summary>The display's refresh rate in Hz; 60 where SDL reports none.</summary>
    public float RefreshRate
    {
        get
        {
            var mode = SDL_GetCurrentDisplayMode(SDL_GetDisplayForWindow(Window));
            return mode != null && mode->refresh_rate > 0 ? mode->refresh_rate : 60f;
        }
    }

    public void Dispose()
    {
        if (Handle == 0) return;
        Renderer.Dispose();
        SDL_DestroyWindow(Window);
        Handle = 0;
    }
}
