using System.Text.Json;
using SDL3;
using static SDL3.SDL;
using Torridor.Client.Shared;
using Torridor.Data;

namespace Torridor.Client.Desktop;

// A saved position can be off-screen after the display layout changes
// The window is therefore validated against the displays still connected before it is reused, and anything unreachable falls back to a fresh default rather than guessing which lost display it belonged on
internal sealed class WindowPlacement {
    private readonly IDeviceStore store;

    private nint _window;
    private WindowBounds _bounds;
    private bool _changed;

    public WindowPlacement(IDeviceStore store) => this.store = store;

    /// <summary>
    /// Caches the chosen bounds so Apply positions the window exactly where the initial size came
    /// from.
    /// </summary>
    public WindowBounds Initial() => _bounds = Saved() is { } saved && IsReachable(saved) ? saved : Default();

    public void Apply(nint window) {
        _window = window;
        // Position is set after creation because the size alone is passed at creation time;
        // maximizing comes last so the restored bounds underneath stay the saved ones.
        SetWindowPosition(window, _bounds.X, _bounds.Y);
        if (_bounds.Maximized) MaximizeWindow(window);
    }

    public void Track(in Event e) {
        switch (e.Type) {
            case (uint)EventType.WindowMoved:
            case (uint)EventType.WindowResized:
            case (uint)EventType.WindowMaximized:
            case (uint)EventType.WindowRestored: Capture(); break;
            // Writing only when focus is lost keeps a drag or resize from hitting the store on
            // every event.
            case (uint)EventType.WindowFocusLost: Save(); break;
        }
    }

    public void Save() {
        // Clearing the flag before writing means a failed write is not retried until the bounds
        // change again.
        if (!_changed) return;
        _changed = false;
        store.Write("window", JsonSerializer.Serialize(_bounds));
    }

    private void Capture() {
        WindowFlags flags = GetWindowFlags(_window);
        // Fullscreen, minimized and hidden states report bounds that should not become the next
        // session's window.
        if ((flags & (WindowFlags.Fullscreen | WindowFlags.Minimized | WindowFlags.Hidden)) != 0) return;

        bool maximized = (flags & WindowFlags.Maximized) != 0;
        // While maximized the previous normal bounds are kept, so only the flag changes.
        WindowBounds next = _bounds with { Maximized = maximized };
        if (!maximized && GetWindowPosition(_window, out int x, out int y) && GetWindowSize(_window, out int w, out int h)) next = new WindowBounds(x, y, w, h, false);

        _changed |= next != _bounds;
        _bounds = next;
    }

    /// <summary>
    /// Anything unreadable or malformed yields null, which sends Initial to the default instead.
    /// </summary>
    private WindowBounds? Saved() => store.Read("window") is { } json && SafeJson.Deserialize<WindowBounds>(json, JsonSerializerOptions.Default) is (var b, null) ? b : null;

    private static bool IsReachable(WindowBounds bounds) {
        if (bounds.Width <= 0 || bounds.Height <= 0) return false;
        foreach (uint id in GetDisplays(out _) ?? []) {
            if (!GetDisplayUsableBounds(id, out Rect display)) continue;
            // The title bar must still land on a display with enough of it on-screen to grab and resize from
            int overlap = Math.Min(bounds.X + bounds.Width, display.X + display.W) - Math.Max(bounds.X, display.X);
            // Needs at least 40 units of the display below the top edge, so the title bar is not
            // at the bottom edge.
            bool titleBarVisible = bounds.Y >= display.Y && bounds.Y < display.Y + display.H - 40;
            // Example: a window at X 1900 with width 800 on a display spanning 0 to 1920 overlaps
            // by 20, too little to grab.
            if (overlap >= 100 && titleBarVisible) return true;
        }
        return false;
    }

    private static WindowBounds Default() {
        uint primary = GetPrimaryDisplay();
        if (!GetDisplayUsableBounds(primary, out Rect usable) || !GetDisplayBounds(primary, out Rect all))
            return new((int)WindowPosCentered(), (int)WindowPosCentered(), 1280, 800, false);
        int width = Math.Min(usable.W - 20, 1050);
        int height = usable.H - 20;
        // A wide display gives the window half its width so a second one fits alongside
        if ((long)all.W * 10 >= (long)all.H * 16 && usable.W > 1600) width = usable.W / 2 - 15;
        return new(usable.X + 10, usable.Y + 10, width, height, false);
    }
}
