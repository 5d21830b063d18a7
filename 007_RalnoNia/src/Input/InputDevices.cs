using System.Numerics;

namespace RalnoNia;

/// <summary>
/// The keyboard and mouse as a host feeds them: Set* as events arrive, NewFrame after a frame's
/// first pass. "Down" and "Up" hold for the first pass of the frame a change happened in; "Hold"
/// while pressed.
/// </summary>
public partial struct InputDevices
{
    public KeyboardDevice Keyboard;
    public MouseDevice Mouse;
    /// <summary>Whether a key, button, scroll or typed text was applied since the last frame.</summary>
    public bool HasEvents;

    public void NewFrame()
    {
        HasEvents = false;
        Keyboard.NewFrame();
        Mouse.NewFrame();
    }
}

public unsafe partial struct KeyboardDevice
{
    const int KeyCount = (int)Key.Count;

    fixed byte held[KeyCount];
    fixed byte down[KeyCount];
    fixed byte up[KeyCount];
    fixed byte repeated[KeyCount];
    /// <summary>The characters typed since the last frame.</summary>
    public fixed char TypedText[32];
    public int TypedCount;

    public void SetKey(Key key, bool isDown, bool isRepeat = false)
    {
        int i = (int)key;
        if (isDown)
        {
            if (held[i] == 0) down[i] = 1;
            if (isRepeat) repeated[i] = 1;
            held[i] = 1;
        }
        else if (held[i] != 0)
        {
            held[i] = 0;
            up[i] = 1;
        }
    }

    public void NewFrame()
    {
        for (int i = 0; i < KeyCount; i++)
            down[i] = up[i] = repeated[i] = 0;
        TypedCount = 0;
    }

    public bool OnKeyDown(Key key) => down[(int)key] != 0;

    public bool AnyKeyDown
    {
        get
        {
            for (int i = 0; i < KeyCount; i++)
                if (down[i] != 0) return true;
            return false;
        }
    }
    public bool OnKeyUp(Key key) => up[(int)key] != 0;
    public bool OnKeyHold(Key key) => held[(int)key] != 0;
    public bool OnKeyDownWithRepeat(Key key) => down[(int)key] != 0 || repeated[(int)key] != 0;
}

public unsafe partial struct MouseDevice
{
    const int ButtonCount = 5;

    public Vector2 Position;
    public Vector2 PreviousPosition;
    public Vector2 ScrollDelta;
    public MouseInputQueue InputQueue;
    fixed byte held[ButtonCount];
    fixed byte down[ButtonCount];
    fixed byte up[ButtonCount];

    public Vector2 Delta => Position - PreviousPosition;

    public void SetButton(int button, bool isDown)
    {
        if (isDown)
        {
            if (held[button] == 0) down[button] = 1;
            held[button] = 1;
        }
        else if (held[button] != 0)
        {
            held[button] = 0;
            up[button] = 1;
        }
    }

    public void NewFrame()
    {
        PreviousPosition = Position;
        ScrollDelta = default;
        for (int i = 0; i < ButtonCount; i++)
            down[i] = up[i] = 0;
    }

    public bool OnButtonDown(int button) => down[button] != 0;
    public bool OnButtonUp(int button) => up[button] != 0;
    public bool OnButtonHold(int button) => held[button] != 0;
    public bool OnButtonDown(MouseButtons button) => OnButtonDown((int)button);
    public bool OnButtonUp(MouseButtons button) => OnButtonUp((int)button);
    public bool OnButtonHold(MouseButtons button) => OnButtonHold((int)button);
}

/// <summary>
/// The input as the GUI sees it in screen space. TransformedInput maps it into local spaces.
/// </summary>
public partial struct InputSystem
{
    public InputDevices Devices;

    public Vector2 UntransformedMousePosition => Devices.Mouse.Position;
    public Vector2 UntransformedMouseDelta => Devices.Mouse.Delta;
}

public partial struct TransformedInput
{
    public Vector2 MousePosition;
    public Vector2 MouseDelta;
    public Gui Gui;
}

public enum InputEventKind
{
    SetCursorPosition,
    MouseButtonDown,
    MouseButtonUp,
    Scroll,
    KeyDown,
    KeyUp,
    Text,
}

/// <summary>
/// One input event as a host queues it; InputDevices.Apply hands it to the devices.
/// </summary>
public struct InputEvent
{
    public InputEventKind Kind;
    public Vector2 Position;
    public MouseButtons Button;
    public Key Key;
    public bool IsRepeat;
    public char Character;

    public static InputEvent CreateSetCursorPosition(Vector2 position) => new() { Kind = InputEventKind.SetCursorPosition, Position = position };
    public static InputEvent CreateMouseButtonDown(MouseButtons button) => new() { Kind = InputEventKind.MouseButtonDown, Button = button };
    public static InputEvent CreateMouseButtonUp(MouseButtons button) => new() { Kind = InputEventKind.MouseButtonUp, Button = button };
    public static InputEvent CreateScroll(Vector2 delta) => new() { Kind = InputEventKind.Scroll, Position = delta };
    public static InputEvent CreateKeyDown(Key key, bool isRepeat = false) => new() { Kind = InputEventKind.KeyDown, Key = key, IsRepeat = isRepeat };
    public static InputEvent CreateKeyUp(Key key) => new() { Kind = InputEventKind.KeyUp, Key = key };
    public static InputEvent CreateText(char character) => new() { Kind = InputEventKind.Text, Character = character };
}

/// <summary>
/// Where the pointer is as events arrive; the position frames see is taken from here when a frame
/// is dispatched.
/// </summary>
public struct MouseInputQueue
{
    public Vector2 QueuedPosition;
}

public partial struct InputDevices
{
    /// <summary>
    /// Applies one event: a host calls this for each event it received before running a frame.
    /// </summary>
    public unsafe void Apply(in InputEvent e)
    {
        HasEvents |= e.Kind != InputEventKind.SetCursorPosition;
        switch (e.Kind)
        {
        case InputEventKind.SetCursorPosition:
            Mouse.InputQueue.QueuedPosition = e.Position;
            Mouse.Position = e.Position;
            break;
        case InputEventKind.MouseButtonDown: Mouse.SetButton((int)e.Button, true); break;
        case InputEventKind.MouseButtonUp: Mouse.SetButton((int)e.Button, false); break;
        case InputEventKind.Scroll: Mouse.ScrollDelta += e.Position; break;
        case InputEventKind.KeyDown: Keyboard.SetKey(e.Key, true, e.IsRepeat); break;
        case InputEventKind.KeyUp: Keyboard.SetKey(e.Key, false); break;
        case InputEventKind.Text:
            if (Keyboard.TypedCount < 32) Keyboard.TypedText[Keyboard.TypedCount++] = e.Character;
            break;
        }
    }
}

/// <summary>
/// The input a host has received and no frame has applied yet, in arrival order: the host's frame
/// applies it to the devices; anything beside the event loop (a window procedure) may enqueue more.
/// </summary>
public sealed class InputRelay : Queue<InputEvent>
{
    public bool HasPendingInput() => Count > 0;

    /// <summary>
    /// Applies the input one frame takes: up to the next press, key release or pointer move after
    /// a press (a key or button going down), or the next press or pointer move after a button
    /// release, so that each press and release reaches a frame of its own, in order, with the
    /// modifiers held and at the pointer position where it happened; a button
    /// released in the frame it was pressed in still counts as pressed there. A button pressed or
    /// released after the pointer moved waits for the next frame, so the elements under the pointer
    /// (one shown on hover, say) are laid out before a press is hit-tested, and a drag sees the
    /// moves before its release. The rest waits for the frames after it.
    /// </summary>
    public void ApplyFrame(ref InputDevices devices)
    {
        bool pressed = false, released = false, moved = false;
        while (TryPeek(out var e))
        {
            bool press = e.Kind is InputEventKind.KeyDown or InputEventKind.MouseButtonDown;
            bool release = e.Kind == InputEventKind.MouseButtonUp;
            bool move = e.Kind == InputEventKind.SetCursorPosition && e.Position != devices.Mouse.Position;
            if (pressed && (press || move || e.Kind == InputEventKind.KeyUp) || released && (press || move) || moved && e.Kind is InputEventKind.MouseButtonDown or InputEventKind.MouseButtonUp) break;
            devices.Apply(Dequeue());
            pressed |= press;
            released |= release;
            moved |= move;
        }
    }
}
