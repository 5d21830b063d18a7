using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;
using SDL;
using static SDL.SDL3;
using Event = global::SDL3.Event;

namespace RalnoNia.SDL3;

/// <summary>
/// Hosts the user GUI in an SDL window: SDL events become RalnoNia input events in InputRelay, a
/// user frame applies them and runs the GUI function through the Gui's frame loop, and Present
/// draws the frame's draw list into the window. The program's event loop (its Main) polls SDL,
/// hands each event to HandleEvent and decides when frames run.
/// </summary>
/// <remarks>
/// GUI units are window pixels divided by the display scale times UiScaleMultiplier.
/// </remarks>
public sealed unsafe class PgSdlHost : IDisposable
{
    public Gui UserGui { get; }
    public InputRelay InputRelay { get; } = new();
    public PgSdlWindow Window { get; private set; }

    /// <summary>The user's zoom on top of the display scale (1 is 100 %).</summary>
    public float UiScaleMultiplier { get; set; } = 1f;

    /// <summary>Now, in Stopwatch ticks.</summary>
    public long Timestamp => Stopwatch.GetTimestamp();

    /// <summary>When the last user frame ran; the next frame's delta time is measured from it.</summary>
    public long LastFrameTimestamp { get; set; }

    /// <summary>The software renderer presents at once, without waiting for the display.</summary>
    public bool VsyncPaced => false;

    public float RefreshRate => Window?.RefreshRate ?? 60f;

    readonly Dictionary<PgCursor, nint> cursors = new();
    PgCursor shownCursor;

    /// <summary>Starts SDL's video: displays can be read from here on, before a window exists.</summary>
    public PgSdlHost()
    {
        if (!SDL_InitSubSystem(SDL_InitFlags.SDL_INIT_VIDEO))
            throw new InvalidOperationException($"SDL video could not start: {SDL_GetError()}");
        UserGui = Gui.Create();
        LastFrameTimestamp = Timestamp;
    }

    public PgSdlWindow CreateWindow(string title, int width, int height)
    {
        Window = new PgSdlWindow(title, width, height);
        return Window;
    }

    public float GetDisplayScale() => Window?.DisplayScale ?? 1f;

    float PixelsPerUnit => GetDisplayScale() * UiScaleMultiplier;

    /// <summary>Queues the input an SDL event carries; other events are the event loop's to handle.</summary>
    public void HandleEvent(in Event e)
    {
        ref readonly SDL_Event ev = ref Unsafe.As<Event, SDL_Event>(ref Unsafe.AsRef(in e));
        switch (ev.Type)
        {
        case SDL_EventType.SDL_EVENT_MOUSE_MOTION:
            InputRelay.Enqueue(InputEvent.CreateSetCursorPosition(ToUnits(ev.motion.x, ev.motion.y)));
            break;
        case SDL_EventType.SDL_EVENT_MOUSE_BUTTON_DOWN:
        case SDL_EventType.SDL_EVENT_MOUSE_BUTTON_UP:
            if (Button(ev.button.button) is not { } button) break;
            InputRelay.Enqueue(InputEvent.CreateSetCursorPosition(ToUnits(ev.button.x, ev.button.y)));
            InputRelay.Enqueue(ev.button.down ? InputEvent.CreateMouseButtonDown(button) : InputEvent.CreateMouseButtonUp(button));
            break;
        case SDL_EventType.SDL_EVENT_MOUSE_WHEEL:
            float flip = ev.wheel.direction == SDL_MouseWheelDirection.SDL_MOUSEWHEEL_FLIPPED ? -1f : 1f;
            InputRelay.Enqueue(InputEvent.CreateScroll(new Vector2(ev.wheel.x, ev.wheel.y) * flip));
            break;
        case SDL_EventType.SDL_EVENT_WINDOW_MOUSE_LEAVE:
            // Far outside the window, so nothing stays hovered.
            InputRelay.Enqueue(InputEvent.CreateSetCursorPosition(new Vector2(-1e6f)));
            break;
        case SDL_EventType.SDL_EVENT_KEY_DOWN:
        case SDL_EventType.SDL_EVENT_KEY_UP:
            var key = ToKey(ev.key.scancode);
            if (key == Key.None) break;
            InputRelay.Enqueue(ev.key.down ? InputEvent.CreateKeyDown(key, ev.key.repeat) : InputEvent.CreateKeyUp(key));
            break;
        case SDL_EventType.SDL_EVENT_TEXT_INPUT:
            foreach (char c in ev.text.GetText() ?? "")
                InputRelay.Enqueue(InputEvent.CreateText(c));
            break;
        }
    }

    /// <summary>
    /// Applies the queued input one frame takes (InputRelay.ApplyFrame) and runs one frame of onGui
    /// over the window's area, with the time since the last frame.
    /// </summary>
    public void RunUserFrame(Action onGui)
    {
        InputRelay.ApplyFrame(ref UserGui.InputSystem.Devices);
        long now = Timestamp;
        double deltaTime = (now - LastFrameTimestamp) / (double)Stopwatch.Frequency;
        LastFrameTimestamp = now;
        if (Window != null) UserGui.Rect = new PgRect(Vector2.Zero, Window.PixelSize / PixelsPerUnit);
        UserGui.RunFrame(deltaTime, onGui);
        ShowCursor(UserGui.State.Cursor);
    }

    /// <summary>
    /// Takes the queued pointer moves up to the first other input without running a frame; true
    /// when there were any.
    /// </summary>
    public bool SkipUserFrame(Action onGui)
    {
        bool skipped = false;
        while (InputRelay.TryPeek(out var e) && e.Kind == InputEventKind.SetCursorPosition)
        {
            UserGui.InputSystem.Devices.Apply(InputRelay.Dequeue());
            skipped = true;
        }
        return skipped;
    }

    /// <summary>
    /// Draws the last frame into the window and shows it, when a frame ran; true when the window's
    /// picture changed.
    /// </summary>
    public bool Present(bool haveFrame)
    {
        if (!haveFrame || Window == null) return false;
        bool changed = Window.Renderer.Draw(UserGui.CurrentUiMesh, PixelsPerUnit);
        Window.Renderer.Present();
        return changed;
    }

    Vector2 ToUnits(float x, float y) => new Vector2(x, y) * (Window?.PixelDensity ?? 1f) / PixelsPerUnit;

    static MouseButtons? Button(byte sdlButton) => sdlButton switch
    {
        1 => MouseButtons.Left,
        2 => MouseButtons.Middle,
        3 => MouseButtons.Right,
        4 => MouseButtons.X1,
        5 => MouseButtons.X2,
        _ => null,
    };

    /// <summary>Keys by their place on the keyboard, as RalnoNia's Key names them.</summary>
    static Key ToKey(SDL_Scancode code) => code switch
    {
        >= SDL_Scancode.SDL_SCANCODE_A and <= SDL_Scancode.SDL_SCANCODE_Z => Key.A + (code - SDL_Scancode.SDL_SCANCODE_A),
        >= SDL_Scancode.SDL_SCANCODE_1 and <= SDL_Scancode.SDL_SCANCODE_9 => Key.D1 + (code - SDL_Scancode.SDL_SCANCODE_1),
        SDL_Scancode.SDL_SCANCODE_0 => Key.D0,
        >= SDL_Scancode.SDL_SCANCODE_F1 and <= SDL_Scancode.SDL_SCANCODE_F12 => Key.F1 + (code - SDL_Scancode.SDL_SCANCODE_F1),
        >= SDL_Scancode.SDL_SCANCODE_F13 and <= SDL_Scancode.SDL_SCANCODE_F24 => Key.F13 + (code - SDL_Scancode.SDL_SCANCODE_F13),
        SDL_Scancode.SDL_SCANCODE_RETURN => Key.Enter,
        SDL_Scancode.SDL_SCANCODE_ESCAPE => Key.Escape,
        SDL_Scancode.SDL_SCANCODE_BACKSPACE => Key.Backspace,
        SDL_Scancode.SDL_SCANCODE_TAB => Key.Tab,
        SDL_Scancode.SDL_SCANCODE_SPACE => Key.Space,
        SDL_Scancode.SDL_SCANCODE_DELETE => Key.Delete,
        SDL_Scancode.SDL_SCANCODE_INSERT => Key.Insert,
        SDL_Scancode.SDL_SCANCODE_HOME => Key.Home,
        SDL_Scancode.SDL_SCANCODE_END => Key.End,
        SDL_Scancode.SDL_SCANCODE_PAGEUP => Key.PageUp,
        SDL_Scancode.SDL_SCANCODE_PAGEDOWN => Key.PageDown,
        SDL_Scancode.SDL_SCANCODE_LEFT => Key.Left,
        SDL_Scancode.SDL_SCANCODE_RIGHT => Key.Right,
        SDL_Scancode.SDL_SCANCODE_UP => Key.Up,
        SDL_Scancode.SDL_SCANCODE_DOWN => Key.Down,
        SDL_Scancode.SDL_SCANCODE_LSHIFT => Key.LeftShift,
        SDL_Scancode.SDL_SCANCODE_RSHIFT => Key.RightShift,
        SDL_Scancode.SDL_SCANCODE_LCTRL => Key.LeftCtrl,
        SDL_Scancode.SDL_SCANCODE_RCTRL => Key.RightCtrl,
        SDL_Scancode.SDL_SCANCODE_LALT => Key.LeftAlt,
        SDL_Scancode.SDL_SCANCODE_RALT => Key.RightAlt,
        SDL_Scancode.SDL_SCANCODE_LGUI => Key.LeftSuper,
        SDL_Scancode.SDL_SCANCODE_RGUI => Key.RightSuper,
        SDL_Scancode.SDL_SCANCODE_MINUS => Key.Minus,
        SDL_Scancode.SDL_SCANCODE_EQUALS => Key.EqualsSign,
        SDL_Scancode.SDL_SCANCODE_LEFTBRACKET => Key.LeftBracket,
        SDL_Scancode.SDL_SCANCODE_RIGHTBRACKET => Key.RightBracket,
        SDL_Scancode.SDL_SCANCODE_BACKSLASH => Key.Backslash,
        SDL_Scancode.SDL_SCANCODE_SEMICOLON => Key.Semicolon,
        SDL_Scancode.SDL_SCANCODE_APOSTROPHE => Key.Apostrophe,
        SDL_Scancode.SDL_SCANCODE_GRAVE => Key.Grave,
        SDL_Scancode.SDL_SCANCODE_COMMA => Key.Comma,
        SDL_Scancode.SDL_SCANCODE_PERIOD => Key.Period,
        SDL_Scancode.SDL_SCANCODE_SLASH => Key.Slash,
        SDL_Scancode.SDL_SCANCODE_CAPSLOCK => Key.CapsLock,
        SDL_Scancode.SDL_SCANCODE_PRINTSCREEN => Key.PrintScreen,
        SDL_Scancode.SDL_SCANCODE_SCROLLLOCK => Key.ScrollLock,
        SDL_Scancode.SDL_SCANCODE_PAUSE => Key.Pause,
        SDL_Scancode.SDL_SCANCODE_APPLICATION => Key.Menu,
        SDL_Scancode.SDL_SCANCODE_KP_ENTER => Key.KeypadEnter,
        _ => Key.None,
    };

    /// <summary>Shows the pointer the last frame asked for, as the system's cursor.</summary>
    void ShowCursor(PgCursor cursor)
    {
        if (cursor == shownCursor || Window == null) return;
        shownCursor = cursor;
        if (!cursors.TryGetValue(cursor, out var handle))
        {
            cursors[cursor] = handle = (nint)SDL_CreateSystemCursor(cursor switch
            {
                PgCursor.Hand => SDL_SystemCursor.SDL_SYSTEM_CURSOR_POINTER,
                PgCursor.Text => SDL_SystemCursor.SDL_SYSTEM_CURSOR_TEXT,
                PgCursor.HorizontalResize => SDL_SystemCursor.SDL_SYSTEM_CURSOR_EW_RESIZE,
                PgCursor.VerticalResize => SDL_SystemCursor.SDL_SYSTEM_CURSOR_NS_RESIZE,
                PgCursor.NwseResize => SDL_SystemCursor.SDL_SYSTEM_CURSOR_NWSE_RESIZE,
                PgCursor.NeswResize => SDL_SystemCursor.SDL_SYSTEM_CURSOR_NESW_RESIZE,
                PgCursor.Move => SDL_SystemCursor.SDL_SYSTEM_CURSOR_MOVE,
                PgCursor.Crosshair => SDL_SystemCursor.SDL_SYSTEM_CURSOR_CROSSHAIR,
                PgCursor.NotAllowed => SDL_SystemCursor.SDL_SYSTEM_CURSOR_NOT_ALLOWED,
                PgCursor.Wait => SDL_SystemCursor.SDL_SYSTEM_CURSOR_WAIT,
                _ => SDL_SystemCursor.SDL_SYSTEM_CURSOR_DEFAULT,
            });
        }
        // A driver without cursors (offscreen, dummy) gives none; the pointer then stays as it is.
        if (handle != 0) SDL_SetCursor((SDL_Cursor*)handle);
    }

    public void Dispose()
    {
        foreach (var handle in cursors.Values)
            if (handle != 0) SDL_DestroyCursor((SDL_Cursor*)handle);
        cursors.Clear();
        Window?.Dispose();
        Window = null;
        UserGui.Dispose();
        SDL_QuitSubSystem(SDL_InitFlags.SDL_INIT_VIDEO);
    }
}
