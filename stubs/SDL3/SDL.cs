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
    Quit = Native.SDL_EventType.SDL_EVENT_QUIT,
    WindowCloseRequested = Native.SDL_EventType.SDL_EVENT_WINDOW_CLOSE_REQUESTED,
    WindowMoved = Native.SDL_EventType.SDL_EVENT_WINDOW_MOVED,
    WindowResized = Native.SDL_EventType.SDL_EVENT_WINDOW_RESIZED,
    WindowMaximized = Native.SDL_EventType.SDL_EVENT_WINDOW_MAXIMIZED,
    WindowRestored = Native.SDL_EventType.SDL_EVENT_WINDOW_RESTORED,
    WindowFocusLost = Native.SDL_EventType.SDL_EVENT_WINDOW_FOCUS_LOST,
    SystemThemeChanged = Native.SDL_EventType.SDL_EVENT_SYSTEM_THEME_CHANGED,
}

public enum SystemTheme
{
    Unknown = Native.SDL_SystemTheme.SDL_SYSTEM_THEME_UNKNOWN,
    Light = Native.SDL_SystemTheme.SDL_SYSTEM_THEME_LIGHT,
    Dark = Native.SDL_SystemTheme.SDL_SYSTEM_THEME_DARK,
}

public enum FileDialog { Open, Save, Folder }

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

    public static nint GetPointerProperty(uint props, string name, nint defaultValue) =>
        SDL_GetPointerProperty((Native.SDL_PropertiesID)props, name, defaultValue);

    /// <summary>Takes the next event off SDL's queue; false when it is empty.</summary>
    public static bool PollEvent(out Event e)
    {
        fixed (Event* p = &e) return SDL_PollEvent((Native.SDL_Event*)p);
    }

    /// <summary>Waits up to timeoutMs (-1: without end) for the next event; false when none came.</summary>
    public static bool WaitEventTimeout(out Event e, int timeoutMs)
    {
        fixed (Event* p = &e) return SDL_WaitEventTimeout((Native.SDL_Event*)p, timeoutMs);
    }

    /// <summary>Reserves event types of the program's own; the first one's number.</summary>
    public static uint RegisterEvents(int count) => SDL_RegisterEvents(count);

    /// <summary>Puts an event of the given type on SDL's queue, from any thread.</summary>
    public static bool PushUserEvent(uint type)
    {
        Native.SDL_Event e = default;
        e.type = type;
        return SDL_PushEvent(&e);
    }

    public static string? GetClipboardText() => SDL_GetClipboardText();

    public static bool SetClipboardText(string text) => SDL_SetClipboardText(text);

    /// <summary>Opens a link with the system's handler for it (a web link in the browser).</summary>
    public static bool OpenURL(string url) => SDL_OpenURL(url);

    public static SystemTheme GetSystemTheme() => (SystemTheme)SDL_GetSystemTheme();

    /// <summary>
    /// Shows the system's dialog for a file to open or save, or a folder; the chosen path, or null
    /// when the person cancels or the system has no dialog. SDL answers from its event loop.
    /// </summary>
    public static Task<string?> ShowFileDialog(nint window, FileDialog kind, string? extension, string? start)
    {
        // SDL reads the filter until it answers, so it lives in native memory until then.
        var dialog = new Dialog(extension);
        nint state = GCHandle.ToIntPtr(GCHandle.Alloc(dialog));
        int count = extension is null ? 0 : 1;
        switch (kind)
        {
            case FileDialog.Open: SDL_ShowOpenFileDialog(&FileChosen, state, W(window), dialog.Filter, count, start, false); break;
            case FileDialog.Save: SDL_ShowSaveFileDialog(&FileChosen, state, W(window), dialog.Filter, count, start); break;
            default: SDL_ShowOpenFolderDialog(&FileChosen, state, W(window), start, false); break;
        }
        return dialog.Done.Task;
    }

    sealed class Dialog
    {
        public readonly TaskCompletionSource<string?> Done = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly Native.SDL_DialogFileFilter* Filter;

        public Dialog(string? extension)
        {
            if (extension is null) return;
            Filter = (Native.SDL_DialogFileFilter*)NativeMemory.Alloc((nuint)sizeof(Native.SDL_DialogFileFilter));
            Filter->name = Filter->pattern = (byte*)Marshal.StringToCoTaskMemUTF8(extension);
        }

        public void Answer(string? path)
        {
            if (Filter != null)
            {
                Marshal.FreeCoTaskMem((nint)Filter->name);
                NativeMemory.Free(Filter);
            }
            Done.SetResult(path);
        }
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    static void FileChosen(nint state, byte** files, int filter)
    {
        var handle = GCHandle.FromIntPtr(state);
        var dialog = (Dialog)handle.Target!;
        handle.Free();
        // SDL answers a cancel with no file or, through zenity, an empty one.
        dialog.Answer(files == null || files[0] == null || *files[0] == 0 ? null : Marshal.PtrToStringUTF8((nint)files[0]));
    }
}
