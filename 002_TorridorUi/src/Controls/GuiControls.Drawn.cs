using System.Numerics;
using RalnoNia;
using Torridor.Ui.Host;

namespace Torridor.Ui.Controls;

public static partial class GuiControls
{
    /// <summary>A row of mutually exclusive segments; the selected one sits on an indicator that glides to it.</summary>
    public static Control<int> SegmentedControl(this Gui gui, ReadOnlySpan<string> labels, int selected, bool disabled = false)
    {
        using var root = gui.Node().Name("segmented").FlowX().Height(28).Padding(2).Enter();
        gui.DrawSdBackgroundRect(6).SolidColor(Colors.SurfaceActive);
        ref var indicator = ref gui.Storage.GetStruct<SegmentIndicator>();
        var container = gui.CurrentNode.Rect;
        var result = selected;
        var firstActable = default(Interactable);
        for (var i = 0; i < labels.Length; i++)
        {
            using var segment = gui.Node().Height(Size.Expand()).PaddingX(12).ContentAlign(0.5f).Enter();
            var actable = gui.CurrentNode.GetInteractable();
            if (i == 0) firstActable = actable;
            if (i == selected)
            {
                var rect = gui.CurrentNode.Rect;
                // The indicator jumps into place the first time and glides after that.
                if (!indicator.Placed)
                    indicator = new SegmentIndicator { X = rect.X - container.X, Width = rect.Width, Placed = true };
                gui.Ease(ref indicator.X, rect.X - container.X);
                gui.Ease(ref indicator.Width, rect.Width);
                using var _ = gui.EnterStateScope();
                gui.SetZIndex(gui.State.ZIndex - 1);
                gui.DrawSdRect(new PgRect(container.X + indicator.X, rect.Y, indicator.Width, rect.Height), 5)
                    .SolidColor(Colors.Surface).Stroke(Colors.BorderSubtle, 1);
            }
            else if (!disabled && actable.OnHover())
                gui.DrawSdBackgroundRect(5).SolidColor(Colors.SurfaceHover);
            gui.SetTextSize(13);
            gui.SetTextFont(i == selected ? Fonts.FontMedium : Fonts.FontRegular);
            gui.SetTextColor(disabled ? Colors.TextDisabled : i == selected ? Colors.TextTitle : Colors.TextSecondary);
            gui.DrawText(labels[i]);
            if (!disabled && actable.OnClick())
                result = i;
        }
        return new() { Value = result, Changed = result != selected, ValueInteractable = firstActable, LayoutNode = gui.CurrentNode };
    }

    /// <summary>Draws laid-out text that can be focused, and copied as a whole with Ctrl+C.</summary>
    public static void SelectableText(this Gui gui, ref TextLayoutDataLayouted text)
    {
        var layout = gui.DrawText(ref text);
        var actable = layout.LayoutNode.GetInteractable().MakeFocusable();
        if (actable.HasFocus() && gui.Input.OnControlHold() && actable.OnKeyDown(Key.C))
            ClientData.Clipboard.SetText(text.TextData.Text.ToString());
    }

    /// <summary>
    /// Draws a text that the element edits while it has focus, and returns it edited. The
    /// interactions given focus the element; Escape takes the focus away when asked. On gaining
    /// focus the caret goes to the end, or the whole text is selected. A password shows as dots.
    /// </summary>
    public static string DrawEditableText2(this Gui gui, string text, LayoutNode node, Interactable actable, out bool changed,
        Interactions interact = Interactions.None, bool moveCursorToEndOnFocus = false, bool escapeRemovesFocus = false,
        bool multiline = false, bool password = false, bool selectAll = false)
    {
        changed = false;
        if (interact != Interactions.None && !actable.HasFocus() && actable.OnAny(interact))
            actable.RequestFocus(FocusReason.Mouse);
        if (escapeRemovesFocus && actable.OnKeyDown(Key.Escape))
            actable.RemoveFocus();
        var layout = gui.PrepareTextLayouted(password ? new string('\u2022', text.Length) : text);
        if (actable.HasFocus())
        {
            var editor = gui.GetTextEditor(actable, ref layout);
            editor.cursorColor = gui.State.TextColor;
            editor.selectionColor = Colors.Selection;
            editor.Multiline = multiline;
            text = editor.ApplyTextEdit(editor.HandleTextEditing(), text, ref changed);
            if (!changed && actable.OnGainedFocus() && (selectAll || moveCursorToEndOnFocus))
                editor.Select(selectAll ? 0 : text.Length, text.Length);
            if (changed)
                gui.RequestPass("Text edited", true);
        }
        gui.DrawText(ref layout);
        return text;
    }

    /// <summary>A list of error messages in the error colour; nothing when there are none.</summary>
    public static void DrawErrors(this Gui gui, string[]? errors)
    {
        if (errors is not { Length: > 0 })
            return;
        using var _ = gui.Node().Width(Size.Expand()).Gap(4).Enter();
        gui.SetTextSize(12);
        gui.SetTextColor(Colors.ErrorText);
        gui.SetWordWrap(WordWrap.Character);
        foreach (var error in errors)
            using (gui.Node().Width(Size.Expand()).Enter())
                gui.DrawText(error);
    }
}

/// <summary>The raised surfaces the client's panes sit on.</summary>
public static class UiIslandDrawing
{
    /// <summary>Fills <paramref name="shape"/> (placed in screen space) as a surface with a border and a soft shadow.</summary>
    public static void DrawUiIsland(this Gui gui, SdShape shape)
    {
        gui.DrawSdShape(Vector2.Zero, shape).OuterShadow(Colors.Shadow, new Vector2(0, 1), 4, 0);
        gui.DrawSdShape(Vector2.Zero, shape).SolidColor(Colors.Surface).Stroke(Colors.BorderSubtle, 1, 0.5f);
    }
}
