using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RalnoNia;
using RalnoNia.SDL3;
using Torridor.Client.AppLifetime.Ui;
using static SDL3.SDL;
using static Torridor.Ui.Colors;

namespace Torridor.Client.Desktop;

// The window draws its own caption and buttons in the client area
// Nonclient hit testing maps the GUI's caption and button elements back to the system's hit codes, so dragging, snapping and the system menu keep working
internal sealed partial class WindowsChrome : IWindowChrome {
    private static class Native {
        public const int GWLP_WNDPROC = -4;
        public const int GWL_STYLE = -16, GWL_EXSTYLE = -20;

        public const uint WM_ERASEBKGND = 0x0014;
        public const uint WM_GETMINMAXINFO = 0x0024;
        public const uint WM_NCCALCSIZE = 0x0083, WM_NCHITTEST = 0x0084, WM_NCMOUSEMOVE = 0x00A0;
        public const uint WM_NCLBUTTONDOWN = 0x00A1, WM_NCLBUTTONUP = 0x00A2, WM_NCLBUTTONDBLCLK = 0x00A3;
        public const uint WM_NCRBUTTONDOWN = 0x00A4, WM_NCRBUTTONUP = 0x00A5, WM_NCRBUTTONDBLCLK = 0x00A6;
        public const uint WM_NCMBUTTONDOWN = 0x00A7, WM_NCMBUTTONDBLCLK = 0x00A9;
        public const uint WM_SYSCOMMAND = 0x0112, WM_MOUSEMOVE = 0x0200;
        public const uint WM_NCMOUSELEAVE = 0x02A2;
        public const uint WM_DPICHANGED = 0x02E0, WM_GETDPISCALEDSIZE = 0x02E4;

        public const int HTCLIENT = 1, HTCAPTION = 2, HTMINBUTTON = 8, HTMAXBUTTON = 9, HTTOP = 12, HTTOPLEFT = 13, HTTOPRIGHT = 14, HTCLOSE = 20;
        public const int SC_SIZE = 0xF000, SC_MOVE = 0xF010, SC_MINIMIZE = 0xF020, SC_MAXIMIZE = 0xF030, SC_CLOSE = 0xF060, SC_RESTORE = 0xF120;

        public const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOZORDER = 0x4, SWP_NOACTIVATE = 0x10, SWP_FRAMECHANGED = 0x20;
        public const uint TME_LEAVE = 0x2, TME_NONCLIENT = 0x10;
        public const uint TPM_RIGHTBUTTON = 0x0002, TPM_RETURNCMD = 0x0100;
        public const uint MF_ENABLED = 0x0, MF_GRAYED = 0x1;
        public const int SM_CYFRAME = 33, SM_CXPADDEDBORDER = 92;

        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct MINMAXINFO {
            /// <summary>
            /// Stands in for the reserved, max size and max position points, six ints, so
            /// ptMinTrackSize lands at its native offset.
            /// </summary>
            public fixed int ptReservedMaxSizeMaxPosition[6];
            public POINT ptMinTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT { public int X, Y; }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int Left, Top, Right, Bottom; }

        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE { public int cx, cy; }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TRACKMOUSEEVENT { public uint cbSize, dwFlags; public nint hwndTrack; public uint dwHoverTime; }

        [DllImport("user32", CharSet = CharSet.Unicode)] public static extern int SetPropW(nint hwnd, string name, nint data);
        [DllImport("user32", CharSet = CharSet.Unicode)] public static extern nint GetPropW(nint hwnd, string name);
        [DllImport("user32")] public static extern nint SetWindowLongPtrW(nint hwnd, int index, nint value);
        [DllImport("user32")] public static extern nint GetWindowLongPtrW(nint hwnd, int index);
        [DllImport("user32")] public static extern nint CallWindowProcW(nint proc, nint hwnd, uint msg, nint wp, nint lp);
        [DllImport("user32")] public static extern nint DefWindowProcW(nint hwnd, uint msg, nint wp, nint lp);
        [DllImport("user32")] public static extern int PostMessageW(nint hwnd, uint msg, nint wp, nint lp);
        [DllImport("user32")] public static extern int SetWindowPos(nint hwnd, nint after, int x, int y, int cx, int cy, uint flags);
        [DllImport("user32")] public static extern int GetClientRect(nint hwnd, out RECT rect);
        [DllImport("user32")] public static extern int ScreenToClient(nint hwnd, ref POINT pt);
        [DllImport("user32")] public static extern int ClientToScreen(nint hwnd, ref POINT pt);
        [DllImport("user32")] public static extern int GetWindowRect(nint hwnd, out RECT rect);
        [DllImport("user32")] public static extern int InvalidateRect(nint hwnd, nint rect, int erase);
        [DllImport("user32")] public static extern int IsZoomed(nint hwnd);
        [DllImport("user32")] public static extern uint GetDpiForWindow(nint hwnd);
        [DllImport("user32")] public static extern int GetSystemMetricsForDpi(int index, uint dpi);
        [DllImport("user32")] public static extern int AdjustWindowRectExForDpi(ref RECT rect, uint style, int menu, uint exStyle, uint dpi);
        [DllImport("user32")] public static extern int TrackMouseEvent(ref TRACKMOUSEEVENT tme);
        [DllImport("user32")] public static extern nint GetSystemMenu(nint hwnd, int revert);
        [DllImport("user32")] public static extern int EnableMenuItem(nint menu, int item, uint flags);
        [DllImport("user32")] public static extern int TrackPopupMenu(nint menu, uint flags, int x, int y, int reserved, nint hwnd, nint rect);
        [DllImport("user32")] public static extern int FillRect(nint dc, ref RECT rect, nint brush);
        [DllImport("gdi32")] public static extern nint CreateSolidBrush(uint color);
        [DllImport("gdi32")] public static extern int DeleteObject(nint obj);
        [DllImport("kernel32")] public static extern int MulDiv(int number, int numerator, int denominator);
    }

    private readonly nint _hwnd;
    private readonly nint _sdlProc;
    private readonly PgSdlHost _host;
    private uint _dpi;

    // The GUI elements that stand for the caption and its buttons in hit testing
    private TagId _caption, _minimize, _maximize, _close;

    // The erase brush is kept in step with the style's surface color; recreating it is a GDI call, so it is only done when the color changes
    private nint _background;
    private PgColor _backgroundColor;

    // The caption button the pointer is over and the one being pressed
    public WindowButton Hovered { get; private set; }
    public WindowButton Pressed { get; private set; }

    public bool IsMaximized => Native.IsZoomed(_hwnd) != 0;

    /// <summary>
    /// Takes over the window's procedure: SDL's own stays behind it for every message the drawn
    /// caption doesn't concern.
    /// </summary>
    public unsafe WindowsChrome(PgSdlWindow window, PgSdlHost host) {
        _host = host;
        _hwnd = GetPointerProperty(GetWindowProperties(window.Handle), "SDL.window.win32.hwnd", 0);
        _dpi = Native.GetDpiForWindow(_hwnd);
        Native.SetPropW(_hwnd, "Torridor.WindowsChrome", GCHandle.ToIntPtr(GCHandle.Alloc(this)));
        _sdlProc = Native.SetWindowLongPtrW(_hwnd, Native.GWLP_WNDPROC, (nint)(delegate* unmanaged[Stdcall]<nint, uint, nint, nint, nint>)&WndProc);
        // The frame is recalculated at once so the system caption goes before the first frame.
        Native.SetWindowPos(_hwnd, 0, 0, 0, 0, 0, Native.SWP_NOMOVE | Native.SWP_NOSIZE | Native.SWP_NOZORDER | Native.SWP_NOACTIVATE | Native.SWP_FRAMECHANGED);
        StretchFramesWhileResizing(window);
    }

    // Lets the D3D12 renderer stretch the last frame to the window while it is being resized
    public static void StretchFramesWhileResizing(PgSdlWindow window) => SetBooleanProperty(GetWindowProperties(window.Handle), "SDL.window.d3d12.scaling_stretch", true);

    // Erased in the theme's surface color rather than the platform default so an unpainted strip never shows through as a bright seam
    private nint EraseBackground(nint dc) {
        if (_background == 0 || _backgroundColor != Surface) {
            if (_background != 0) Native.DeleteObject(_background);
            _backgroundColor = Surface;
            // GDI's color layout puts red in the low byte and blue in the third, so channels are
            // scaled from 0 to 1 into bytes in that order.
            _background = Native.CreateSolidBrush(((uint)MathF.Round(_backgroundColor.R * 255) << 0) | ((uint)MathF.Round(_backgroundColor.G * 255) << 8) | ((uint)MathF.Round(_backgroundColor.B * 255) << 16));
        }
        Native.GetClientRect(_hwnd, out Native.RECT rect);
        Native.FillRect(dc, ref rect, _background);
        // Nonzero tells the system the background has been erased.
        return 1;
    }


    public void SetHitTargets(TagId caption, TagId minimize, TagId maximize, TagId close) {
        _caption = caption;
        _minimize = minimize;
        _maximize = maximize;
        _close = close;
    }

    /// <summary>
    /// Height of the top resize strip at the window's current DPI, since the drawn caption leaves
    /// no system frame there.
    /// </summary>
    private int ResizeBand => Native.GetSystemMetricsForDpi(Native.SM_CYFRAME, _dpi) + Native.GetSystemMetricsForDpi(Native.SM_CXPADDEDBORDER, _dpi);

    // The frame the window's styles add at the given DPI: both side borders together, and the bottom border
    private (int Width, int Height) FrameSize(uint dpi) {
        Native.RECT frame = new();
        Native.AdjustWindowRectExForDpi(ref frame, (uint)Native.GetWindowLongPtrW(_hwnd, Native.GWL_STYLE), 0, (uint)Native.GetWindowLongPtrW(_hwnd, Native.GWL_EXSTYLE), dpi);
        // Left is negative after adjustment, so the width is both borders; Bottom alone is the
        // lower border since the rect started at zero.
        return (frame.Right - frame.Left, frame.Bottom);
    }

    // A change in hover or press state repaints the window so the buttons follow it
    private void SetButtonState(WindowButton hovered, WindowButton pressed) {
        if (hovered == Hovered && pressed == Pressed) return;
        Hovered = hovered;
        Pressed = pressed;
        // Zero as the rect invalidates the whole client area without erasing it.
        Native.InvalidateRect(_hwnd, 0, 0);
    }

    private static WindowButton ButtonFromHit(nint hit) => hit switch {
        Native.HTMINBUTTON => WindowButton.Minimize,
        Native.HTMAXBUTTON => WindowButton.Maximize,
        Native.HTCLOSE => WindowButton.Close,
        _ => WindowButton.None
    };

    private nint HitTest(uint msg, nint wp, nint lp) {
        // The system's answer is kept wherever it isn't the client area, so the frame's edges still resize
        nint system = Native.DefWindowProcW(_hwnd, msg, wp, lp);
        if (system != Native.HTCLIENT) return system;

        // Coordinates are signed 16-bit screen values; casting through short keeps negatives from
        // displays left of or above the primary.
        Native.POINT pt = new() { X = unchecked((short)lp), Y = unchecked((short)(lp >> 16)) };
        Native.ScreenToClient(_hwnd, ref pt);
        Native.GetClientRect(_hwnd, out Native.RECT client);
        int band = ResizeBand;
        // The top edge is handed back as resize hit codes because the caption covers the frame
        // there; corners take twice the band width. A maximized window has no edges to resize.
        if (!IsMaximized && pt.Y < band) return pt.X < band * 2 ? Native.HTTOPLEFT : pt.X >= client.Right - band * 2 ? Native.HTTOPRIGHT : Native.HTTOP;

        // Hit testing uses the GUI's logical units, so the physical point is divided by display
        // scale times UI scale.
        float scale = _host.GetDisplayScale() * _host.UiScaleMultiplier;
        bool found = _host.UserGui.InternalData.InteractableSystem.FindInteractableAtPoint(new Vector2(pt.X / scale, pt.Y / scale), Interactions.PointerDown | Interactions.PointerUp | Interactions.PointerMove | Interactions.Scroll | Interactions.Drag, out Interactable hit);
        // Points over no interactable stay client so the GUI handles them normally.
        if (!found) return Native.HTCLIENT;

        TagId id = hit.Id;
        if (id == _caption) return Native.HTCAPTION;
        if (id == _minimize) return Native.HTMINBUTTON;
        if (id == _maximize) return Native.HTMAXBUTTON;
        if (id == _close) return Native.HTCLOSE;
        return Native.HTCLIENT;
    }

    private nint ShowSystemMenu(nint lp) {
        nint menu = Native.GetSystemMenu(_hwnd, 0);
        bool zoomed = IsMaximized;
        // Restore is only offered while maximized; moving, sizing and maximizing only while not
        Native.EnableMenuItem(menu, Native.SC_RESTORE, zoomed ? Native.MF_ENABLED : Native.MF_GRAYED);
        Native.EnableMenuItem(menu, Native.SC_SIZE, zoomed ? Native.MF_GRAYED : Native.MF_ENABLED);
        Native.EnableMenuItem(menu, Native.SC_MOVE, zoomed ? Native.MF_GRAYED : Native.MF_ENABLED);
        Native.EnableMenuItem(menu, Native.SC_MAXIMIZE, zoomed ? Native.MF_GRAYED : Native.MF_ENABLED);
        // Returning the command instead of letting the menu dispatch it allows posting it as an
        // ordinary system command once the menu has closed.
        int command = Native.TrackPopupMenu(menu, Native.TPM_RETURNCMD | Native.TPM_RIGHTBUTTON, unchecked((short)lp), unchecked((short)(lp >> 16)), 0, _hwnd, 0);
        // Zero means the menu was dismissed without a choice.
        if (command != 0) Native.PostMessageW(_hwnd, Native.WM_SYSCOMMAND, command, 0);
        return 0;
    }

    // A press on the caption buttons arrives as a nonclient message the GUI never sees, so it is handed on as a complete click at the pointer's position
    private static MouseButtons? PressedButton(uint msg) => msg switch {
        Native.WM_NCLBUTTONDOWN or Native.WM_NCLBUTTONDBLCLK => MouseButtons.Left,
        Native.WM_NCMBUTTONDOWN or Native.WM_NCMBUTTONDBLCLK => MouseButtons.Middle,
        Native.WM_NCRBUTTONDOWN or Native.WM_NCRBUTTONDBLCLK => MouseButtons.Right,
        _ => null
    };

    /// <summary>
    /// Down and up are queued back to back after the cursor move so the GUI registers a whole click
    /// on the button under the pointer.
    /// </summary>
    private void ForwardPressToGui(MouseButtons button, nint lp) {
        Native.POINT pt = new() { X = unchecked((short)lp), Y = unchecked((short)(lp >> 16)) };
        Native.ScreenToClient(_hwnd, ref pt);
        float scale = _host.GetDisplayScale() * _host.UiScaleMultiplier;
        _host.InputRelay.Enqueue(InputEvent.CreateSetCursorPosition(new Vector2(pt.X / scale, pt.Y / scale)));
        _host.InputRelay.Enqueue(InputEvent.CreateMouseButtonDown(button));
        _host.InputRelay.Enqueue(InputEvent.CreateMouseButtonUp(button));
        // Repaints so the GUI processes the queued input promptly.
        Native.InvalidateRect(_hwnd, 0, 0);
    }

    private unsafe nint Handle(uint msg, nint wp, nint lp) {
        switch (msg) {
            case Native.WM_NCCALCSIZE when wp != 0: {
                // The system frame stays on the sides and bottom; the top edge goes back to where
                // it was, so the caption is client area. A maximized window overhangs the screen by
                // its resize band, which is kept off.
                var rect = (Native.RECT*)lp;
                int top = rect->Top;
                Native.CallWindowProcW(_sdlProc, _hwnd, msg, wp, lp);
                rect->Top = top + (IsMaximized ? ResizeBand : 0);
                return 0;
            }
            case Native.WM_NCHITTEST:
                return HitTest(msg, wp, lp);
            case Native.WM_ERASEBKGND:
                return EraseBackground(wp);
            case Native.WM_GETMINMAXINFO: {
                Native.CallWindowProcW(_sdlProc, _hwnd, msg, wp, lp);
                var info = (Native.MINMAXINFO*)lp;
                info->ptMinTrackSize = new Native.POINT { X = Native.MulDiv(MinWidth, (int)_dpi, 96), Y = Native.MulDiv(MinHeight, (int)_dpi, 96) };
                return 0;
            }
            case Native.WM_DPICHANGED:
                _dpi = (uint)(wp & 0xFFFF);
                break;
            case Native.WM_GETDPISCALEDSIZE: {
                // The client area scales with the DPI; the frame around it is the new DPI's own.
                uint next = (uint)(wp & 0xFFFF);
                Native.GetWindowRect(_hwnd, out Native.RECT window);
                var (frameWidth, frameHeight) = FrameSize(_dpi);
                var (nextWidth, nextHeight) = FrameSize(next);
                var size = (Native.SIZE*)lp;
                size->cx = Native.MulDiv(window.Right - window.Left - frameWidth, (int)next, (int)_dpi) + nextWidth;
                size->cy = Native.MulDiv(window.Bottom - window.Top - frameHeight, (int)next, (int)_dpi) + nextHeight;
                return 1;
            }
            case Native.WM_NCMOUSEMOVE: {
                WindowButton over = ButtonFromHit(wp);
                SetButtonState(over, Pressed == over ? Pressed : WindowButton.None);
                var track = new Native.TRACKMOUSEEVENT { cbSize = (uint)sizeof(Native.TRACKMOUSEEVENT), dwFlags = Native.TME_LEAVE | Native.TME_NONCLIENT, hwndTrack = _hwnd };
                Native.TrackMouseEvent(ref track);
                if (over != WindowButton.None) return 0;
                break;
            }
            case Native.WM_NCMOUSELEAVE:
            case Native.WM_MOUSEMOVE:
                SetButtonState(WindowButton.None, WindowButton.None);
                break;
            case Native.WM_NCLBUTTONUP when ButtonFromHit(wp) is var up and not WindowButton.None: {
                // A click is a press and a release on the same button.
                if (up == Pressed)
                    Native.PostMessageW(_hwnd, Native.WM_SYSCOMMAND, up switch {
                        WindowButton.Minimize => Native.SC_MINIMIZE,
                        WindowButton.Maximize => IsMaximized ? Native.SC_RESTORE : Native.SC_MAXIMIZE,
                        _ => Native.SC_CLOSE
                    }, 0);
                SetButtonState(up, WindowButton.None);
                return 0;
            }
            case Native.WM_NCRBUTTONUP when wp == Native.HTCAPTION:
                return ShowSystemMenu(lp);
        }
        // The GUI sees presses outside its area too, so it can close its popups.
        if (PressedButton(msg) is { } button) {
            ForwardPressToGui(button, lp);
            if (ButtonFromHit(wp) is var down and not WindowButton.None) {
                SetButtonState(down, button == MouseButtons.Left ? down : WindowButton.None);
                return 0;
            }
        }
        return Native.CallWindowProcW(_sdlProc, _hwnd, msg, wp, lp);
    }

    // The smallest window, in units at 96 DPI
    private const int MinWidth = 480, MinHeight = 320;

    /// <summary>
    /// Called by the system as the window procedure, so it must be unmanaged-callable with the
    /// stdcall convention.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static nint WndProc(nint hwnd, uint msg, nint wp, nint lp) {
        // The instance is found through a GCHandle stored as a window property, since a static
        // callback has no other way to reach it; that property must be set before this procedure
        // receives messages.
        var chrome = (WindowsChrome)GCHandle.FromIntPtr(Native.GetPropW(hwnd, "Torridor.WindowsChrome")).Target!;
        return chrome.Handle(msg, wp, lp);
    }
}
