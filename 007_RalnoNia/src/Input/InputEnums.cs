namespace RalnoNia;

/// <summary>
/// Mouse buttons by index: the int overloads of the input queries take these numbers.
/// </summary>
public enum MouseButtons
{
    Left = 0,
    Right = 1,
    Middle = 2,
    X1 = 3,
    X2 = 4,
    Primary = Left,
    Main = Left,
    Secondary = Right,
}

[Flags]
public enum Modifiers
{
    None = 0,
    Shift = 1,
    Control = 2,
    Alt = 4,
    Super = 8,
    Ctrl = Control,
}

/// <summary>
/// Keyboard keys by their position on a US layout. Second names are the spellings callers use.
/// The modifier keys come first (1 to 8), as a shortcut recorder that skips them counts on.
/// </summary>
public enum Key
{
    None,
    LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt, LeftSuper, RightSuper,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
    Enter, Escape, Backspace, Tab, Space, Delete, Insert, Home, End, PageUp, PageDown,
    Left, Right, Up, Down,
    Minus, EqualsSign, LeftBracket, RightBracket, Backslash, Semicolon, Apostrophe, Grave, Comma, Period, Slash,
    CapsLock, PrintScreen, ScrollLock, Pause, Menu,
    KeypadEnter,
    Count,
    Esc = Escape,
    Spacebar = Space,
    LeftControl = LeftCtrl,
    RightControl = RightCtrl,
    ArrowLeft = Left,
    ArrowRight = Right,
    ArrowUp = Up,
    ArrowDown = Down,
    LeftArrow = Left,
    RightArrow = Right,
    UpArrow = Up,
    DownArrow = Down,
    Pipe = Backslash,
}
