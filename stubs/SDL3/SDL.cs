// A thin layer over SDL (stubs/, see the README): the code calls SDL through `using static SDL3.SDL`
// with unprefixed names. NuGet serves ppy.SDL3-CS (namespace SDL, class SDL3, SDL_-prefixed
// names, libSDL3 inside); each member here hands on to it. Window handles are SDL_Window* as nint.
using System.Runtime.InteropServices;
using static global::SDL.SDL3;
using Native = global::SDL;

namespace SDL3;

[Flags]
public enum WindowFlags : ulong
{
    Fullscreen = Native.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN,
    Hidden = Native.SDL_WindowFlags.SDL_WINDOW_HIDDEN,
    Minimized = Native.SDL_WindowFlags.SDL_WINDOW_MINIMIZED,
    Maximized = Native.SDL_WindowFlags.SDL_WINDOW_MAXIMIZED,
}

public enum EventType : uint
{
    WindowMoved = Native.SDL_EventType.SDL_EVENT_WINDOW_MOVED,
    WindowResized = Native.SDL_EventType.SDL_EVENT_WINDOW_RESIZED,
    WindowMaximized = Native.SDL_EventType.SDL_EVENT_WINDOW_MAXIMIZED,
    WindowRestored = Native.SDL_EventType.SDL_EVENT_WINDOW_RESTORED,
    WindowFocusLost = Native.SDL_EventType.SDL_EVENT_WINDOW_FOCUS_LOST,
}

public struct Rect
{
    public int X, Y, W, H;
}

/// <summary>
/// An SDL event as SDL stores it (128 bytes, the type first); readers that need more than the
/// type view the same bytes as ppy.SDL3-CS's SDL_Event.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 128)]
public struct Event
{
    [FieldOffset(0)] public uint Type;
}

public static unsafe class SDL
{
    static Native.SDL_Window* W(nint window) => (Native.SDL_Window*)window;

    public static WindowFlags GetWindowFlags(nint window) => (WindowFlags)SDL_GetWindowFlags(W(window));

    public static bool SetWindowPosition(nint window, int x, int y) => SDL_SetWindowPosition(W(window), x, y);

    public static bool MaximizeWindow(nint window) => SDL_MaximizeWindow(W(window));

    public static bool GetWindowPosition(nint window, out int x, out int y)
    {
        int px, py;
        bool ok = SDL_GetWindowPosition(W(window), &px, &py);
        (x, y) = (px, py);
        return ok;
    }

    public static bool GetWindowSize(nint window, out int w, out int h)
    {
        int pw, ph;
        bool ok = SDL_GetWindowSize(W(window), &pw, &ph);
        (w, h) = (pw, ph);
        return ok;
    }

    /// <summary>The connected displays' ids, or null when SDL can't list them.</summary>
    public static uint[]? GetDisplays(out int count)
    {
        int n;
        Native.SDL_DisplayID* ids = SDL_GetDisplays(&n);
        count = ids == null ? 0 : n;
        if (ids == null) return null;
        var result = new uint[n];
        for (int i = 0; i < n; i++) result[i] = (uint)ids[i];
        SDL_free(ids);
        return result;
    }

    public static bool GetDisplayUsableBounds(uint displayID, out Rect rect)
    {
        Native.SDL_Rect r;
        bool ok = SDL_GetDisplayUsableBounds((Native.SDL_DisplayID)displayID, &r);
        rect = new Rect { X = r.x, Y = r.y, W = r.w, H = r.h };
        return ok;
    }

    public static bool GetDisplayBounds(uint displayID, out Rect rect)
    {
        Native.SDL_Rect r;
        bool ok = SDL_GetDisplayBounds((Native.SDL_DisplayID)displayID, &r);
        rect = new Rect { X = r.x, Y = r.y, W = r.w, H = r.h };
        return ok;
    }

    public static uint GetPrimaryDisplay() => (uint)SDL_GetPrimaryDisplay();

    /// <summary>The window position that centres a window on the display (SDL_WINDOWPOS_CENTERED).</summary>
    public static uint WindowPosCentered() => SDL_WINDOWPOS_CENTERED;

    public static uint GetWindowProperties(nint window) => (uint)SDL_GetWindowProperties(W(window));

    public static bool SetBooleanProperty(uint props, string name, bool value) =>
        SDL_SetBooleanProperty((Native.SDL_PropertiesID)props, name, value);

    /// <summary>Takes the next event off SDL's queue; false when it is empty.</summary>
    public static bool PollEvent(out Event e)
    {
        fixed (Event* p = &e) return SDL_PollEvent((Native.SDL_Event*)p);
    }
}
