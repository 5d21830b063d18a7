namespace RalnoNia;

/// <summary>
/// Where lines may break. Callers' spellings of WordWrap map onto these through SetWordWrap.
/// </summary>
public enum LineBreakMode { WordOnly, GraphemeOnly, WordOrGrapheme, Never }

/// <summary>
/// Whether a line feed in the text starts a new line (Break) or is laid out inline.
/// </summary>
public enum LineFeedMode { Break, Inline }

/// <summary>
/// The CSS white-space style switch that SetWordWrap maps onto LineBreakMode and LineFeedMode.
/// Word, Letter, NoWrap and NoWrapAndNoBreak are the four modes; the other names are the
/// spellings callers use for them.
/// </summary>
public enum WordWrap
{
    Word,
    Letter,
    NoWrap,
    NoWrapAndNoBreak,
    Words = Word, WrapWord = Word, Normal = Word, BasicWrap = Word, Auto = Word, WhiteSpace = Word, Reflow = Word, SingleWord = Word,
    Character = Letter, WordOrCharacter = Letter, Anywhere = Letter, SplitAnywhere = Letter, Split = Letter, BreakWithHyphens = Letter,
    None = NoWrap, Disable = NoWrap, No = NoWrap, NoWordWrap = NoWrap, DontWrap = NoWrap, NewLines = NoWrap, NoWrapInPixels = NoWrap,
    ScrollOnOneLine = NoWrapAndNoBreak, OVERFLOW = NoWrapAndNoBreak, TextDoesNotFit = NoWrapAndNoBreak,
}

public enum LineOverflowMode { Visible, Clip, ClipWithEllipsis }

public enum TextCaseMode { None, Upper, Lower, Capitalize }

public enum TextFrame { LineBox, InkBox }

public enum ParagraphJustifyMode { None, Spacing }

public enum LineCrossSize { FontLineHeight, FontAscentDescent }

public enum LineLeadingTrimMode { None, Trim }

public enum LineTruncationMode
{
    None,
    Ellipsis,
    Clip,
    Trailing = Ellipsis,
    End = Ellipsis,
    LastLine = Ellipsis,
}

/// <summary>
/// At most MaxLineCount lines are laid out; the last one is cut as Mode says. A zero count means
/// no limit.
/// </summary>
public record struct LineTruncation(int MaxLineCount, LineTruncationMode Mode);

public enum TextLengthUnit { Pixels, FontSize }

/// <summary>
/// A text measure in pixels or in multiples of the font size.
/// </summary>
public record struct TextLength(float Value, TextLengthUnit Unit = TextLengthUnit.Pixels)
{
    public readonly float ToPixels(float fontSize) => Unit == TextLengthUnit.FontSize ? Value * fontSize : Value;
    public static implicit operator TextLength(float pixels) => new(pixels);
}

/// <summary>
/// How strongly baselines and x-heights snap to whole screen-pixel rows, 0 - 1 each.
/// </summary>
public struct FontHintingConfig
{
    public float SnapBaselineT;
    public float SnapXHeightT;
}

/// <summary>
/// A font's vertical measures at one size, in pixels. Descent is positive, below the baseline.
/// </summary>
public struct PgFontVerticalMetrics
{
    public float Ascent;
    public float Descent;
    public float LineGap;
    public float LineHeight => Ascent + Descent + LineGap;
}

/// <summary>
/// The font data a PgFont points at. The unscaled metrics are in font units; loading a font file
/// fills them.
/// </summary>
public struct PgFontData
{
    public int Generation;
    /// <summary>The font file's place in PgFontFile's list.</summary>
    public int FileIndex;
    public float UnitsPerEm;
    public float Ascent;
    public float Descent;
    public float LineGap;
}

/// <summary>
/// A handle on loaded font data. The default handle is no font and is never alive.
/// </summary>
public unsafe partial struct PgFont : IEquatable<PgFont>
{
    public PgFontData* DataPtr;
    public int Generation;

    public bool IsAlive => DataPtr != null && DataPtr->Generation == Generation;

    public PgFontVerticalMetrics GetVerticalMetrics(float fontSize)
    {
        float scale = fontSize / DataPtr->UnitsPerEm;
        return new PgFontVerticalMetrics { Ascent = DataPtr->Ascent * scale, Descent = DataPtr->Descent * scale, LineGap = DataPtr->LineGap * scale };
    }

    public bool Equals(PgFont other) => DataPtr == other.DataPtr && Generation == other.Generation;
    public override bool Equals(object obj) => obj is PgFont other && Equals(other);
    public override int GetHashCode() => HashCode.Combine((nint)DataPtr, Generation);
    public static bool operator ==(PgFont a, PgFont b) => a.Equals(b);
    public static bool operator !=(PgFont a, PgFont b) => !a.Equals(b);
}
