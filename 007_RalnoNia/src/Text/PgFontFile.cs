using StbTrueTypeSharp;
using static StbTrueTypeSharp.StbTrueType;

namespace RalnoNia;

/// <summary>
/// A loaded font file: stb_truetype reads its tables. PgFontData.FileIndex points here, so that
/// the unmanaged PgFont handle can reach it.
/// </summary>
public sealed unsafe class PgFontFile
{
    static readonly List<PgFontFile> files = new();
    static readonly object gate = new();

    public readonly string Name;
    public readonly stbtt_fontinfo Info;
    readonly Dictionary<int, int> glyphByCodepoint = new();
    readonly Dictionary<int, (int Advance, int LeftSideBearing)> metricsByGlyph = new();

    PgFontFile(string name, stbtt_fontinfo info)
    {
        Name = name;
        Info = info;
    }

    internal static PgFontFile Get(PgFontData* data) => files[data->FileIndex];

    internal static int Add(string name, byte[] bytes, out PgFontFile file)
    {
        var info = CreateFont(bytes, 0) ?? throw new ArgumentException($"{name} is not a font file stb_truetype can read.", nameof(bytes));
        file = new PgFontFile(name, info);
        lock (gate)
        {
            files.Add(file);
            return files.Count - 1;
        }
    }

    public int GlyphIndex(int codepoint)
    {
        lock (glyphByCodepoint)
        {
            if (!glyphByCodepoint.TryGetValue(codepoint, out int glyph))
                glyphByCodepoint[codepoint] = glyph = stbtt_FindGlyphIndex(Info, codepoint);
            return glyph;
        }
    }

    /// <summary>Advance and left side bearing in font units.</summary>
    public (int Advance, int LeftSideBearing) HorizontalMetrics(int glyph)
    {
        lock (metricsByGlyph)
        {
            if (!metricsByGlyph.TryGetValue(glyph, out var metrics))
            {
                int advance, lsb;
                stbtt_GetGlyphHMetrics(Info, glyph, &advance, &lsb);
                metricsByGlyph[glyph] = metrics = (advance, lsb);
            }
            return metrics;
        }
    }

    /// <summary>The kerning between two glyphs in font units.</summary>
    public int Kerning(int glyph, int next) => stbtt_GetGlyphKernAdvance(Info, glyph, next);

    /// <summary>
    /// The glyph's coverage bitmap at the scale (pixels per font unit), one byte a pixel; x and y
    /// place its top-left corner from the pen position on the baseline.
    /// </summary>
    public byte[] Rasterize(int glyph, float scale, out int width, out int height, out int x, out int y)
    {
        int w, h, xoff, yoff;
        byte* bitmap = stbtt_GetGlyphBitmap(Info, scale, scale, glyph, &w, &h, &xoff, &yoff);
        (width, height, x, y) = (w, h, xoff, yoff);
        if (bitmap == null) return Array.Empty<byte>();
        var result = new Span<byte>(bitmap, w * h).ToArray();
        stbtt_FreeBitmap(bitmap, null);
        return result;
    }
}

public unsafe partial struct PgFont
{
    /// <summary>Loads a TrueType or OpenType font file; the name is for messages.</summary>
    public static PgFont FromBytes(string name, byte[] bytes)
    {
        int index = PgFontFile.Add(name, bytes, out var file);
        int ascent, descent, lineGap;
        stbtt_GetFontVMetrics(file.Info, &ascent, &descent, &lineGap);
        var data = Memory.AllocationContext.GlobalContext.Alloc<PgFontData>();
        *data = new PgFontData
        {
            Generation = 1,
            FileIndex = index,
            // Pixels per font unit at 1 px per em, so a font size is the em size in pixels.
            UnitsPerEm = 1f / stbtt_ScaleForMappingEmToPixels(file.Info, 1f),
            Ascent = ascent,
            Descent = -descent,
            LineGap = lineGap,
        };
        return new PgFont { DataPtr = data, Generation = 1 };
    }

    public static PgFont FromFile(string path) => FromBytes(Path.GetFileName(path), File.ReadAllBytes(path));

    public PgFontFile FontFile => PgFontFile.Get(DataPtr);

    /// <summary>Pixels per font unit at the font size.</summary>
    public float ScaleFor(float fontSize) => fontSize / DataPtr->UnitsPerEm;
}
