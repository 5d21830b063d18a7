using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using RalnoNia.Memory;

namespace RalnoNia;

public enum TextEncoding { Utf16, Utf8 }

/// <summary>
/// Text bytes in unmanaged memory with their encoding.
/// </summary>
public unsafe struct StringView
{
    public View<byte> Bytes;
    public TextEncoding Encoding;

    public StringView(View<byte> bytes, TextEncoding encoding)
    {
        Bytes = bytes;
        Encoding = encoding;
    }

    /// <summary>A UTF-16 copy of the string in the arena.</summary>
    public static StringView CopyFromString(ScratchArena arena, string text)
    {
        var bytes = arena.PushArray<byte>(text.Length * sizeof(char));
        MemoryMarshal.AsBytes(text.AsSpan()).CopyTo(bytes.AsSpan());
        return new StringView(bytes, TextEncoding.Utf16);
    }

    public bool IsEmpty => Bytes.Count == 0;

    /// <summary>The characters, decoded into the arena when the text is UTF-8.</summary>
    public ReadOnlySpan<char> Chars(ScratchArena arena)
    {
        if (Encoding == TextEncoding.Utf16)
            return new ReadOnlySpan<char>(Bytes.Ptr, Bytes.Count / sizeof(char));
        var chars = arena.PushArray<char>(System.Text.Encoding.UTF8.GetCharCount(Bytes.AsSpan()));
        System.Text.Encoding.UTF8.GetChars(Bytes.AsSpan(), chars.AsSpan());
        return chars.AsSpan();
    }

    public override string ToString() => Encoding == TextEncoding.Utf16
        ? new string((char*)Bytes.Ptr, 0, Bytes.Count / sizeof(char))
        : System.Text.Encoding.UTF8.GetString(Bytes.AsSpan());
}

/// <summary>
/// The header of a text kept in gui storage: the bytes follow in a slot of Capacity characters.
/// </summary>
public unsafe struct StorageStringData
{
    public byte* Bytes;
    public int ByteCount;
    public int Capacity;
    public TextEncoding Encoding;
}

/// <summary>
/// A text kept in gui storage across passes. A text longer than its capacity is cut.
/// </summary>
public unsafe struct StorageString
{
    public StorageStringData* DataPtr;

    int CharSize => DataPtr->Encoding == TextEncoding.Utf16 ? sizeof(char) : 1;

    public bool IsEmpty => DataPtr->ByteCount == 0;

    public StringView AsStringView() => new(new View<byte>(DataPtr->Bytes, DataPtr->ByteCount), DataPtr->Encoding);

    public void Reset() => DataPtr->ByteCount = 0;

    public void Set(ReadOnlySpan<char> text)
    {
        var target = new Span<byte>(DataPtr->Bytes, DataPtr->Capacity * CharSize);
        if (DataPtr->Encoding == TextEncoding.Utf16)
        {
            var bytes = MemoryMarshal.AsBytes(text);
            int count = Math.Min(bytes.Length, target.Length) & ~1;
            bytes[..count].CopyTo(target);
            DataPtr->ByteCount = count;
        }
        else
        {
            int chars = text.Length;
            while (Encoding.UTF8.GetByteCount(text[..chars]) > target.Length) chars--;
            DataPtr->ByteCount = Encoding.UTF8.GetBytes(text[..chars], target);
        }
    }

    public void Set(string text) => Set(text.AsSpan());

    public override string ToString() => AsStringView().ToString();
}

/// <summary>
/// One glyph placed by a layout: Rect is its advance box on its line, relative to the layout's
/// top-left corner.
/// </summary>
public struct LayoutedGlyph
{
    public PgRect Rect;
    public int GlyphIndex;
    /// <summary>The glyph's character in the text; -1 for an added ellipsis.</summary>
    public int CharIndex;
    public int Line;
    public float Baseline;
}

/// <summary>
/// Glyphs laid out in lines. XMin is the left edge of the leftmost line (lines are aligned in the
/// box by ParagraphAdvanceAlign).
/// </summary>
public struct CpuGlyphLayout
{
    public View<LayoutedGlyph> AllLayoutedGlyphs;
    public float XMin;
    public Vector2 Size;
    public int LineCount;
    public float LineHeight;
    public PgFont Font;
    public float FontSize;
}

/// <summary>
/// What a layout keeps across passes: the version of the text it was made from.
/// </summary>
public struct CrossPassTextLayout
{
    public int NativeStringVersionId;
}

/// <summary>
/// A laid-out text and where it goes: TextBounds is the box of its glyphs.
/// </summary>
public unsafe struct TextLayoutData
{
    public CpuGlyphLayout* TextLayout;
    public PgRect TextBounds;
    public CrossPassTextLayout* CrossPassLayout;
    public StringView Text;
    public PgColor Color;
    public LayoutNode LayoutNode;
}

/// <summary>
/// A text laid out into a layout node made for it: the node is sized to the text.
/// </summary>
public struct TextLayoutDataLayouted
{
    public TextLayoutData TextData;
    public LayoutNode LayoutNode => TextData.LayoutNode;
}

/// <summary>
/// Lays out text with the font metrics: lines break at spaces (or between characters) to fit a
/// width, at line feeds, and are cut to a line count with an ellipsis.
/// </summary>
public static unsafe class TextLayouter
{
    const char Ellipsis = '\u2026';

    public static CpuGlyphLayout* Layout(ScratchArena arena, ReadOnlySpan<char> text, in TextLayoutProperties p, float maxWidth)
    {
        var result = arena.PushStruct(new CpuGlyphLayout { Font = p.Font, FontSize = p.FontSize });
        if (!p.Font.IsAlive)
            return result;
        var file = p.Font.FontFile;
        float scale = p.Font.ScaleFor(p.FontSize);
        var metrics = p.Font.GetVerticalMetrics(p.FontSize);
        float lineHeight = metrics.LineHeight + p.ParagraphCrossGap.ToPixels(p.FontSize);
        result->LineHeight = lineHeight;
        var caseText = p.TextCaseMode switch
        {
            TextCaseMode.Upper => text.ToString().ToUpperInvariant().AsSpan(),
            TextCaseMode.Lower => text.ToString().ToLowerInvariant().AsSpan(),
            _ => text,
        };
        var glyphs = new List<LayoutedGlyph>(caseText.Length + 1);
        bool wraps = p.LineBreakMode != LineBreakMode.Never && !float.IsInfinity(maxWidth);
        int maxLines = p.LineTruncation.MaxLineCount > 0 ? p.LineTruncation.MaxLineCount : int.MaxValue;
        float spacing = p.GlyphAdvanceOffset.ToPixels(p.FontSize), wordSpacing = p.WhitespaceAdvanceOffset.ToPixels(p.FontSize);
        float x = 0f;
        int line = 0, lineStart = 0, breakAfter = -1, previousGlyph = -1;
        bool truncated = false;

        void NewLine(List<LayoutedGlyph> list, int from)
        {
            line++;
            float shift = from < list.Count ? list[from].Rect.X : x;
            for (int i = from; i < list.Count; i++)
            {
                var g = list[i];
                g.Rect.X -= shift;
                g.Rect.Y += lineHeight * (line - g.Line);
                g.Baseline += lineHeight * (line - g.Line);
                g.Line = line;
                list[i] = g;
            }
            x -= shift;
            lineStart = from;
            breakAfter = -1;
        }

        for (int i = 0; i < caseText.Length && !truncated; i++)
        {
            char c = caseText[i];
            if (c == '\n' && p.LineFeedMode == LineFeedMode.Break)
            {
                if (line + 1 >= maxLines) { truncated = i + 1 < caseText.Length; break; }
                x = 0f;
                NewLine(glyphs, glyphs.Count);
                x = 0f;
                previousGlyph = -1;
                continue;
            }
            int codepoint = c;
            if (char.IsHighSurrogate(c) && i + 1 < caseText.Length && char.IsLowSurrogate(caseText[i + 1]))
                codepoint = char.ConvertToUtf32(c, caseText[++i]);
            if (c is '\n' or '\r' or '\t') codepoint = ' ';
            int glyph = file.GlyphIndex(codepoint);
            float advance = file.HorizontalMetrics(glyph).Advance * scale + spacing;
            if (codepoint == ' ') advance += wordSpacing;
            if (c == '\t') advance = p.TabAdvanceSize.Value > 0 ? p.TabAdvanceSize.ToPixels(p.FontSize) : advance * 4;
            if (previousGlyph >= 0) x += file.Kerning(previousGlyph, glyph) * scale;

            if (wraps && codepoint != ' ' && x + advance > maxWidth && glyphs.Count > lineStart)
            {
                bool byWord = p.LineBreakMode is LineBreakMode.WordOnly or LineBreakMode.WordOrGrapheme && breakAfter >= lineStart;
                bool byGrapheme = p.LineBreakMode is LineBreakMode.GraphemeOnly or LineBreakMode.WordOrGrapheme && !byWord;
                if ((byWord || byGrapheme) && line + 1 >= maxLines)
                {
                    truncated = true;
                    break;
                }
                if (byWord) NewLine(glyphs, breakAfter + 1);
                else if (byGrapheme) NewLine(glyphs, glyphs.Count);
            }
            glyphs.Add(new LayoutedGlyph
            {
                Rect = new PgRect(x, line * lineHeight, advance, lineHeight),
                GlyphIndex = glyph,
                CharIndex = i,
                Line = line,
                Baseline = line * lineHeight + metrics.Ascent,
            });
            if (codepoint == ' ') breakAfter = glyphs.Count - 1;
            x += advance;
            previousGlyph = glyph;
        }

        // A line wider than the box, or the last line of cut text, ends in an ellipsis.
        bool ellipsis = p.LineOverflowMode == LineOverflowMode.ClipWithEllipsis || p.LineTruncation.Mode == LineTruncationMode.Ellipsis;
        if (ellipsis && (truncated || (!float.IsInfinity(maxWidth) && LineWidth(glyphs, line) > maxWidth + 0.01f)))
        {
            int glyph = file.GlyphIndex(Ellipsis);
            float advance = file.HorizontalMetrics(glyph).Advance * scale;
            while (glyphs.Count > 0 && glyphs[^1].Line == line && glyphs[^1].Rect.Right + advance > maxWidth)
                glyphs.RemoveAt(glyphs.Count - 1);
            float at = glyphs.Count > 0 && glyphs[^1].Line == line ? glyphs[^1].Rect.Right : 0f;
            glyphs.Add(new LayoutedGlyph { Rect = new PgRect(at, line * lineHeight, advance, lineHeight), GlyphIndex = glyph, CharIndex = -1, Line = line, Baseline = line * lineHeight + metrics.Ascent });
        }

        // Lines are aligned in the widest line's box.
        float width = 0f;
        for (int l = 0; l <= line; l++) width = MathF.Max(width, LineWidth(glyphs, l));
        if (!float.IsInfinity(maxWidth) && p.LineOverflowMode != LineOverflowMode.Visible) width = MathF.Min(width, maxWidth);
        result->XMin = float.MaxValue;
        for (int l = 0, start = 0; l <= line; l++)
        {
            int end = start;
            while (end < glyphs.Count && glyphs[end].Line == l) end++;
            float offset = (width - LineWidth(glyphs, l)) * p.ParagraphAdvanceAlign;
            for (int i = start; i < end; i++)
            {
                var g = glyphs[i];
                g.Rect.X += offset;
                glyphs[i] = g;
            }
            result->XMin = MathF.Min(result->XMin, offset);
            start = end;
        }
        if (result->XMin == float.MaxValue) result->XMin = 0f;
        var view = arena.PushArray<LayoutedGlyph>(glyphs.Count);
        CollectionsMarshal.AsSpan(glyphs).CopyTo(view.AsSpan());
        result->AllLayoutedGlyphs = view;
        result->LineCount = line + 1;
        result->Size = new Vector2(width, (line + 1) * lineHeight - p.ParagraphCrossGap.ToPixels(p.FontSize));
        return result;
    }

    static float LineWidth(List<LayoutedGlyph> glyphs, int line)
    {
        float width = 0f;
        foreach (var g in glyphs)
            if (g.Line == line && (g.GlyphIndex != 0 || g.CharIndex >= 0)) width = MathF.Max(width, g.Rect.Right);
        return width;
    }
}

/// <summary>
/// Text drawing: a text is laid out with the current text state, gets a layout node sized to it
/// (the width it needs, at most its parent's, and the height of its wrapped lines), and its glyphs
/// are recorded in the draw list.
/// </summary>
public static unsafe class GuiTextExtensions
{
    static ReadOnlySpan<char> Chars(Gui gui, ReadOnlySpan<byte> bytes, TextEncoding encoding) =>
        new StringView(new View<byte>((byte*)Unsafe.AsPointer(ref MemoryMarshal.GetReference(bytes)), bytes.Length), encoding).Chars(gui.Storage.Scratch);

    /// <summary>Lays out text at a position within a width, without a node.</summary>
    public static TextLayoutData PrepareText(this Gui gui, ReadOnlySpan<char> text, Vector2 position, float maxWidth, ref TextLayoutProperties properties)
    {
        var layout = TextLayouter.Layout(gui.Storage.Scratch, text, properties, maxWidth);
        return new TextLayoutData
        {
            TextLayout = layout,
            TextBounds = new PgRect(position + new Vector2(layout->XMin, 0), new Vector2(layout->Size.X, layout->Size.Y)),
            Color = gui.State.TextColor,
        };
    }

    public static TextLayoutData PrepareText(this Gui gui, string text, Vector2 position, float maxWidth, ref TextLayoutProperties properties) =>
        gui.PrepareText(text.AsSpan(), position, maxWidth, ref properties);

    public static TextLayoutDataLayouted PrepareTextLayouted(this Gui gui, ReadOnlySpan<char> text)
    {
        var node = gui.Node().MaxWidth(Size.Percentage(1f));
        var data = node.DataPtr;
        ref var properties = ref gui.State.TextProperties;
        // The wrapped height follows the width the last pass gave the node; the width the node asks
        // for is that of the unwrapped text.
        var natural = TextLayouter.Layout(gui.Storage.Scratch, text, properties, float.PositiveInfinity);
        float width = data->HasPreviousRect && data->Rect.Width < natural->Size.X ? data->Rect.Width : float.PositiveInfinity;
        var layout = float.IsInfinity(width) ? natural : TextLayouter.Layout(gui.Storage.Scratch, text, properties, width);
        data->IntrinsicSize = new Vector2(natural->Size.X, layout->Size.Y);
        ref var crossPass = ref gui.Storage.GetStruct<CrossPassTextLayout>();
        PgRect rect = node.Rect;
        float crossFree = rect.Height - layout->Size.Y;
        return new TextLayoutDataLayouted
        {
            TextData = new TextLayoutData
            {
                TextLayout = layout,
                TextBounds = new PgRect(rect.X + layout->XMin + gui.State.TextAdvanceOffset, rect.Y + MathF.Max(0f, crossFree) * gui.State.ParagraphCrossAlign + gui.State.TextCrossOffset,
                    layout->Size.X, layout->Size.Y),
                CrossPassLayout = (CrossPassTextLayout*)Unsafe.AsPointer(ref crossPass),
                Text = new StringView(gui.Storage.Scratch.PushArray(text).Reinterpret<byte>(), TextEncoding.Utf16),
                Color = gui.State.TextColor,
                LayoutNode = node,
            },
        };
    }

    public static TextLayoutDataLayouted PrepareTextLayouted(this Gui gui, string text) => gui.PrepareTextLayouted((text ?? "").AsSpan());

    public static TextLayoutDataLayouted PrepareTextLayouted(this Gui gui, ReadOnlySpan<byte> text, TextEncoding encoding) =>
        gui.PrepareTextLayouted(Chars(gui, text, encoding));

    public static TextLayoutDataLayouted PrepareTextLayouted(this Gui gui, StringView text) => gui.PrepareTextLayouted(text.Chars(gui.Storage.Scratch));

    public static TextLayoutDataLayouted PrepareTextLayouted(this Gui gui, StorageString text) => gui.PrepareTextLayouted(text.AsStringView());

    /// <summary>Records the glyphs of a laid-out text, in its colour, at its bounds.</summary>
    public static TextLayoutData DrawText(this Gui gui, ref TextLayoutData text)
    {
        var layout = text.TextLayout;
        if (layout == null) return text;
        float scale = layout->Font.IsAlive ? layout->Font.ScaleFor(layout->FontSize) : 0f;
        Vector2 origin = text.TextBounds.Position - new Vector2(layout->XMin, 0);
        var glyphs = layout->AllLayoutedGlyphs;
        for (int i = 0; i < glyphs.Count; i++)
        {
            ref var g = ref glyphs[i];
            var rect = g.Rect.AddPosition(origin);
            gui.CurrentUiMesh.Add(new DrawCommand
            {
                Kind = DrawCommandKind.Glyph,
                Quad = new PgVertexQuad(rect, text.Color),
                Position = new Vector2(rect.X, origin.Y + g.Baseline),
                Font = layout->Font,
                GlyphIndex = g.GlyphIndex,
                GlyphScale = scale,
            }, gui.State.ZIndex);
        }
        return text;
    }

    public static TextLayoutData DrawText(this Gui gui, ref TextLayoutDataLayouted text) => gui.DrawText(ref text.TextData);

    public static TextLayoutData DrawText(this Gui gui, ReadOnlySpan<char> text)
    {
        var layouted = gui.PrepareTextLayouted(text);
        return gui.DrawText(ref layouted.TextData);
    }

    public static TextLayoutData DrawText(this Gui gui, string text) => gui.DrawText((text ?? "").AsSpan());

    public static TextLayoutData DrawText(this Gui gui, View<char> text) => gui.DrawText(text.AsSpan());

    public static TextLayoutData DrawText(this Gui gui, StringView text) => gui.DrawText(text.Chars(gui.Storage.Scratch));

    public static TextLayoutData DrawText(this Gui gui, ReadOnlySpan<byte> text, TextEncoding encoding) => gui.DrawText(Chars(gui, text, encoding));
}

public unsafe partial struct GuiStorage
{
    /// <summary>
    /// A text of at most capacity characters kept at this call site; isNew on first use.
    /// </summary>
    public StorageString GetString(int capacity, TextEncoding encoding, out bool isNew)
    {
        var header = Scopes.GetSlot<StorageStringData>(1, out isNew);
        int charSize = encoding == TextEncoding.Utf16 ? sizeof(char) : 1;
        byte* bytes = Scopes.GetSlot<byte>(capacity * charSize, out bool newBytes);
        if (isNew || newBytes || header->Capacity != capacity || header->Encoding != encoding)
            *header = new StorageStringData { Capacity = capacity, Encoding = encoding };
        header->Bytes = bytes;
        return new StorageString { DataPtr = header };
    }
}
