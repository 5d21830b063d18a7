using System.Numerics;

namespace RalnoNia;

public enum DrawCommandKind
{
    /// <summary>A signed-distance shape centred on Position, filled and outlined by its effects.</summary>
    Shape,
    /// <summary>A plain quad.</summary>
    Quad,
    /// <summary>A glyph of Font: Quad is its advance box in the text colour, Position its pen
    /// position on the baseline; the renderer rasterizes it at GlyphScale.</summary>
    Glyph,
}

public enum DrawEffectKind
{
    SolidColor,
    Stroke,
    OuterShadow,
    LinearGradient,
    /// <summary>Fills with a texture: From is its centre's offset from the shape's, To its size.</summary>
    Texture,
}

/// <summary>
/// One effect of a shape: how its inside, outline or surroundings are coloured.
/// </summary>
public struct DrawEffect
{
    public DrawEffectKind Kind;
    public PgColor Color;
    public PgColor Color2;
    public float Width;
    public float Offset;
    public float Blur;
    public float Spread;
    public Vector2 From;
    public Vector2 To;
    /// <summary>The texture's handle (PgTextureHandle.Value) for Texture.</summary>
    public int Texture;
    /// <summary>The next effect of the same shape, or -1.</summary>
    public int Next;
}

/// <summary>
/// One recorded draw, with the state it was recorded under. The renderer draws the commands of a
/// pass by ZIndex, and in recording order within one z index.
/// </summary>
public unsafe struct DrawCommand
{
    public DrawCommandKind Kind;
    public SdShapeData* Shape;
    public Vector2 Position;
    public PgVertexQuad Quad;
    public PgFont Font;
    public int GlyphIndex;
    public float GlyphScale;
    public Matrix4x4 Transform;
    public PgRect ClipRect;
    public SdShapeData* ClipShape;
    public PgColor BlendColor;
    public int ZIndex;
    /// <summary>The shape's effects, a chain through DrawEffect.Next; -1 for none.</summary>
    public int FirstEffect;
    public int LastEffect;
}
