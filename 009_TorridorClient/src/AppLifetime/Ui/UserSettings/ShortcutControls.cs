/*
 * Provides immediate-mode widgets for recording and showing keyboard shortcuts. ShortcutInput
 * draws a focusable box. While it has focus, Backspace or Esc clears the current value; otherwise
 * TryCapture records the first non-modifier key pressed this frame together with the held
 * modifiers. DrawKeys and DrawHeldKeys render chips of modifier names joined by "+". Describe
 * builds the same text as a plain string. KeyName maps a few keys to readable labels and falls
 * back to the enum name.
 */
using System;
using System.Linq;
using RalnoNia;
using Torridor.Client.Shared.Commands;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.UiText;
using Key = RalnoNia.Key;

namespace Torridor.Client.AppLifetime.Ui.UserSettings;

internal static class ShortcutControls
{
    /// <summary>
    /// Key values at or below this are treated as modifiers and are never captured as the main key.
    /// </summary>
    private const int LastModifierKey = 8;

    /// <summary>
    /// Distinct removes values that appear more than once from aliased enum names, so each key is
    /// checked only once per frame.
    /// </summary>
    private static readonly Key[] CapturableKeys = Enum.GetValues<Key>().Distinct()
        .Where(x => (int)x > LastModifierKey).ToArray();

    public static bool TryCapture(Gui gui,
        out Shortcut shortcut)
    {
        // Keys are checked in enum order, so if several are pressed in the same frame, the first
        // one in that order wins.
        foreach (var key in CapturableKeys)
        {
            if (!gui.Input.OnKeyDown(key))
                continue;

            shortcut = Shortcut.Create(ShortcutBindings.HeldModifiers(gui), key);
            return true;
        }

        shortcut = default;
        return false;
    }

    public static Control<Shortcut> ShortcutInput(this Gui gui,
        Shortcut value,
        string placeholder)
    {
        using var node = gui.Node().MinWidth(140).Height(28).FlowX()
            .PaddingX(9).Gap(6).ContentAlignY(0.5f).Enter();

        var interactable = gui.CurrentNode.GetInteractable();
        var focusable = interactable.MakeFocusable(Interactions.Click);
        var focused = focusable.HasFocus();
        var changed = false;

        var frame = gui.DrawSdBackgroundRect(4);

        if (focused)
            frame.Stroke(Colors.Focus, 2);
        else
            frame.Stroke(Colors.Border);

        if (focused)
        {
            // When no shortcut is set, this branch is skipped and TryCapture runs, so these keys
            // are handled like any other key.
            if (!value.IsNone() && (gui.Input.OnKeyDown(Key.Backspace) ||
                    gui.Input.OnKeyDown(Key.Esc)))
            {
                value = default;
                changed = true;
            }
            else if (TryCapture(gui, out var next))
            {
                value = next;
                changed = true;
            }
        }

        gui.SetTextSize(13);

        // Display priority: the set shortcut first, then the live held modifiers while focused,
        // otherwise the placeholder.
        if (!value.IsNone())
        {
            DrawKeys(gui, value, Colors.SurfaceSubtle, Colors.TextSecondary);
        }
        else if (focused)
        {
            DrawHeldKeys(gui);
        }
        else
        {
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(placeholder);
        }

        // The caller must store Value, because the parameter is only a local copy. Changed is true
        // only on the frame a clear or capture happens.
        return new()
        {
            Value = value,
            Changed = changed,
            ValueInteractable = focusable,
            LayoutNode = gui.CurrentNode
        };
    }

    /// <summary>
    /// Shows the modifiers held right now, followed by a thin accent bar that marks where the main
    /// key will appear.
    /// </summary>
    public static void DrawHeldKeys(Gui gui)
    {
        using var node = gui.Node().Height(20).FlowX().PaddingX(6).Gap(5)
            .ContentAlignY(0.5f).Enter();
        gui.DrawSdBackgroundRect(3)
            .SolidColor(Colors.Surface)
            .Stroke(Colors.Focus, 1.5f);

        gui.SetTextSize(12);
        DrawModifiers(gui, ShortcutBindings.HeldModifiers(gui), Colors.AccentText);

        using (gui.Node(1, 12).Enter())
            gui.DrawBackgroundRect(Colors.Accent);
    }

    public static void DrawKeys(Gui gui,
        Shortcut shortcut,
        PgColor background,
        PgColor text)
    {
        using var node = gui.Node().Height(20).FlowX().PaddingX(6).Gap(5)
            .ContentAlignY(0.5f).Enter();
        gui.DrawSdBackgroundRect(3).SolidColor(background);

        gui.SetTextSize(12);

        DrawModifiers(gui, shortcut.Modifiers, text);
        gui.SetTextColor(text);
        gui.DrawText(KeyName(shortcut.Key));
    }

    private static void DrawModifiers(Gui gui,
        Modifiers modifiers,
        PgColor text)
    {
        if (modifiers.HasFlag(Modifiers.Ctrl))
            DrawModifier(gui, KeyCtrl, text);

        if (modifiers.HasFlag(Modifiers.Alt))
            DrawModifier(gui, KeyAlt, text);

        if (modifiers.HasFlag(Modifiers.Shift))
            DrawModifier(gui, KeyShift, text);
    }

    /// <summary>
    /// Every modifier is followed by a dimmed "+", so the key name drawn after the last one reads
    /// as the final part.
    /// </summary>
    private static void DrawModifier(Gui gui,
        string name,
        PgColor text)
    {
        gui.SetTextColor(text);
        gui.DrawText(name);
        gui.SetTextColor(Colors.TextPlaceholder);
        gui.DrawText("+");
    }

    /// <summary>
    /// Modifiers follow the same Ctrl, Alt, Shift order as DrawModifiers. For example, Ctrl+Shift
    /// with key K gives KeyCtrl + "+" + KeyShift + "+" + "K".
    /// </summary>
    public static string Describe(Shortcut shortcut)
    {
        return (shortcut.Modifiers.HasFlag(Modifiers.Ctrl) ? KeyCtrl + "+" : "") +
            (shortcut.Modifiers.HasFlag(Modifiers.Alt) ? KeyAlt + "+" : "") +
            (shortcut.Modifiers.HasFlag(Modifiers.Shift) ? KeyShift + "+" : "") +
            KeyName(shortcut.Key);
    }

    /// <summary>
    /// Any key not listed falls back to its enum name via ToString.
    /// </summary>
    private static string KeyName(Key key)
    {
        return key switch
        {
            Key.Esc => KeyEsc,
            Key.Backspace => KeyBackspace,
            Key.Minus => "-",
            Key.Left => KeyLeft,
            Key.Right => KeyRight,
            Key.Up => KeyUp,
            Key.Down => KeyDown,
            _ => key.ToString()
        };
    }
}
