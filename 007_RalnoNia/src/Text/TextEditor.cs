using System.Numerics;
using RalnoNia.Internal;

namespace RalnoNia;

/// <summary>
/// The system clipboard as the text editor copies to and pastes from; a host installs it in
/// TextEditUtils.Clipboard.
/// </summary>
public interface ITextClipboard
{
    string? GetText();
    void SetText(string text);
}

/// <summary>
/// The caret and selection of the one text being edited: the focused element's (Key). A text
/// that gains focus gets a fresh caret.
/// </summary>
public struct TextEditState
{
    public ulong Key;
    public int Caret;
    /// <summary>The other end of the selection; equal to Caret when nothing is selected.</summary>
    public int Anchor;
}

/// <summary>
/// One edit of a pass: the characters from Start, Length of them, replaced by Inserted.
/// </summary>
public struct TextEditResult
{
    public bool HasEdit;
    public int Start;
    public int Length;
    public string Inserted;

    /// <summary>The text with the edit made.</summary>
    public readonly string Apply(ReadOnlySpan<char> text) => string.Concat(text[..Start], Inserted, text[(Start + Length)..]);
}

/// <summary>
/// Edits a laid-out text in the focused element: typing, Backspace and Delete, the arrows, Home
/// and End (Shift extends the selection), Ctrl+A, the clipboard (Ctrl+C, Ctrl+X, Ctrl+V), and
/// placing or dragging the caret with the pointer. The caret and selection are drawn each pass.
/// </summary>
public unsafe struct TextEditor
{
    public Gui Gui;
    public Interactable Interactable;
    public TextLayoutData Layout;
    public PgColor cursorColor;
    public PgColor selectionColor;
    /// <summary>Enter inserts a line feed.</summary>
    public bool Multiline;

    ref TextEditState State => ref Gui.InternalData.TextEditState;

    /// <summary>
    /// Handles this frame's keys and pointer, draws the caret and selection, and returns the edit
    /// to make, if any. Nothing happens while the element has no focus.
    /// </summary>
    public TextEditResult HandleTextEditing()
    {
        var result = default(TextEditResult);
        if (!Interactable.HasFocus())
            return result;
        var text = Layout.Text.Chars(Gui.Storage.Scratch);
        ref var state = ref State;
        if (state.Key != Interactable.DataPtr->Key)
            state = new TextEditState { Key = Interactable.DataPtr->Key, Caret = text.Length, Anchor = text.Length };
        state.Caret = Math.Clamp(state.Caret, 0, text.Length);
        state.Anchor = Math.Clamp(state.Anchor, 0, text.Length);

        bool shift = Gui.Input.OnKeyHold(Key.LeftShift) || Gui.Input.OnKeyHold(Key.RightShift);
        bool control = Gui.Input.OnKeyHold(Key.LeftCtrl) || Gui.Input.OnKeyHold(Key.RightCtrl);
        int start = Math.Min(state.Caret, state.Anchor), end = Math.Max(state.Caret, state.Anchor);

        if (Interactable.OnPointerDown())
        {
            state.Caret = CharIndexAt(text, Gui.Input.MousePosition);
            if (!shift) state.Anchor = state.Caret;
        }
        else if (Interactable.OnHold() && Interactable.IsDragging())
            state.Caret = CharIndexAt(text, Gui.Input.MousePosition);
        else if (Pressed(Key.Left))
            Move(shift, start != end && !shift ? start : Step(text, state.Caret, -1, control));
        else if (Pressed(Key.Right))
            Move(shift, start != end && !shift ? end : Step(text, state.Caret, 1, control));
        else if (Pressed(Key.Home))
            Move(shift, control ? 0 : text[..state.Caret].LastIndexOf('\n') + 1);
        else if (Pressed(Key.End))
            Move(shift, control || text[state.Caret..].IndexOf('\n') < 0 ? text.Length : state.Caret + text[state.Caret..].IndexOf('\n'));
        else if (control && Pressed(Key.A))
        {
            state.Anchor = 0;
            state.Caret = text.Length;
        }
        else if (control && (Pressed(Key.C) || Pressed(Key.X)))
        {
            if (start != end)
                TextEditUtils.Clipboard?.SetText(text[start..end].ToString());
            if (Gui.Input.OnKeyDown(Key.X))
                result = Replace(start, end, "");
        }
        else if (control && Pressed(Key.V))
            result = Replace(start, end, TextEditUtils.Clipboard?.GetText() ?? "");
        else if (Pressed(Key.Backspace))
            result = start != end ? Replace(start, end, "") : Replace(Step(text, start, -1, control), start, "");
        else if (Pressed(Key.Delete))
            result = start != end ? Replace(start, end, "") : Replace(start, Step(text, start, 1, control), "");
        else if (Multiline && (Pressed(Key.Enter) || Pressed(Key.KeypadEnter)))
            result = Replace(start, end, "\n");
        else if (Gui.State.IsFirstPassThisFrame() && Gui.Input.Devices.Keyboard.TypedCount > 0 && !control)
        {
            ref var keyboard = ref Gui.Input.Devices.Keyboard;
            var typed = "";
            for (int i = 0; i < keyboard.TypedCount; i++)
                typed += keyboard.TypedText[i];
            result = Replace(start, end, Multiline ? typed : typed.Replace("\n", "").Replace("\r", ""));
        }

        // A text edited this pass is laid out anew next pass; the caret shows where it will be.
        if (!result.HasEdit)
            Draw(text);
        return result;
    }

    /// <summary>Selects from anchor to caret (the caret alone when they are equal).</summary>
    public void Select(int anchor, int caret) =>
        State = new TextEditState { Key = Interactable.DataPtr->Key, Caret = caret, Anchor = anchor };

    readonly bool Pressed(Key key) => Interactable.OnKeyDownWithRepeat(key);

    void Move(bool extend, int to)
    {
        State.Caret = to;
        if (!extend) State.Anchor = to;
    }

    TextEditResult Replace(int from, int to, string inserted)
    {
        if (from == to && inserted.Length == 0)
            return default;
        State.Caret = State.Anchor = from + inserted.Length;
        return new TextEditResult { HasEdit = true, Start = from, Length = to - from, Inserted = inserted };
    }

    /// <summary>The caret one character (or, by word, to the next word's edge) before or after at.</summary>
    static int Step(ReadOnlySpan<char> text, int at, int direction, bool byWord)
    {
        int i = Math.Clamp(at + direction, 0, text.Length);
        if (i > 0 && i < text.Length && char.IsLowSurrogate(text[i]))
            i = Math.Clamp(i + direction, 0, text.Length);
        if (!byWord)
            return i;
        if (direction < 0)
        {
            while (i > 0 && char.IsWhiteSpace(text[i])) i--;
            while (i > 0 && !char.IsWhiteSpace(text[i - 1])) i--;
        }
        else
        {
            while (i < text.Length && char.IsWhiteSpace(text[i - 1])) i++;
            while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
        }
        return i;
    }

    /// <summary>Where the glyphs are drawn from: the layout's top-left corner.</summary>
    Vector2 Origin => Layout.TextBounds.Position - new Vector2(Layout.TextLayout->XMin, 0);

    /// <summary>The caret's place before character index: its left edge and line.</summary>
    (float X, int Line) CaretAt(ReadOnlySpan<char> text, int index)
    {
        var glyphs = Layout.TextLayout->AllLayoutedGlyphs;
        int previous = -1;
        for (int i = 0; i < glyphs.Count; i++)
        {
            ref var g = ref glyphs[i];
            if (g.CharIndex < 0) continue;
            if (g.CharIndex >= index)
            {
                // A glyph that starts its line is reached by the caret only after a line feed.
                if (text[index..g.CharIndex].IndexOf('\n') < 0)
                    return (g.Rect.X, g.Line);
                break;
            }
            previous = i;
        }
        int after = previous < 0 ? 0 : glyphs[previous].CharIndex + 1;
        int line = previous < 0 ? 0 : glyphs[previous].Line;
        int feeds = text[Math.Min(after, index)..index].Count('\n');
        return feeds > 0 || previous < 0 ? (0f, line + feeds) : (glyphs[previous].Rect.Right, line);
    }

    /// <summary>The character index nearest to a point: the caret position a click there gives.</summary>
    int CharIndexAt(ReadOnlySpan<char> text, Vector2 point)
    {
        var layout = Layout.TextLayout;
        var local = point - Origin;
        int line = Math.Clamp((int)MathF.Floor(local.Y / MathF.Max(1f, layout->LineHeight)), 0, Math.Max(0, layout->LineCount - 1));
        int best = text.Length;
        float bestDistance = float.MaxValue;
        for (int i = 0; i <= text.Length; i++)
        {
            var (x, caretLine) = CaretAt(text, i);
            if (caretLine != line) continue;
            float distance = MathF.Abs(x - local.X);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = i;
            }
        }
        return best;
    }

    void Draw(ReadOnlySpan<char> text)
    {
        if (Layout.TextLayout == null)
            return;
        var origin = Origin;
        float lineHeight = Layout.TextLayout->LineHeight;
        int start = Math.Min(State.Caret, State.Anchor), end = Math.Max(State.Caret, State.Anchor);
        if (start != end)
        {
            var glyphs = Layout.TextLayout->AllLayoutedGlyphs;
            for (int i = 0; i < glyphs.Count; i++)
            {
                ref var g = ref glyphs[i];
                if (g.CharIndex >= start && g.CharIndex < end)
                    Gui.DrawRect(g.Rect.AddPosition(origin), selectionColor);
            }
        }
        var caret = CaretAt(text, State.Caret);
        Gui.DrawRect(new PgRect(origin.X + caret.X, origin.Y + caret.Line * lineHeight, 1f, lineHeight), cursorColor);
    }

    /// <summary>Makes the edit in a text kept in gui storage; changed is set when there was one.</summary>
    public void ApplyTextEditToStorageString(in TextEditResult edit, StorageString target, ref bool changed)
    {
        if (!edit.HasEdit)
            return;
        target.Set(edit.Apply(target.AsStringView().Chars(Gui.Storage.Scratch)));
        changed = true;
    }

    /// <summary>The text with the edit made; changed is set when there was one.</summary>
    public string ApplyTextEdit(in TextEditResult edit, string text, ref bool changed)
    {
        if (!edit.HasEdit)
            return text;
        changed = true;
        return edit.Apply(text);
    }
}

public static class TextEditUtils
{
    /// <summary>What Ctrl+C, Ctrl+X and Ctrl+V use; none until a host installs it.</summary>
    public static ITextClipboard? Clipboard;

    /// <summary>An editor for a laid-out text drawn in the element; it edits only while the element has focus.</summary>
    public static TextEditor GetTextEditor(this Gui gui, Interactable interactable, ref TextLayoutDataLayouted layout) =>
        new() { Gui = gui, Interactable = interactable, Layout = layout.TextData };
}
