/*
 * Holds one positioned glyph: a transform that maps the unit square onto the glyph's quad, the
 * glyph's index within its font and the index of its run properties.
 */
using System.Numerics;
using System.Runtime.InteropServices;

namespace RalnoNia;

// <summary>
// A data structure containing information about a glyph on
// a specific location in the block
// </summary>

[StructLayout(LayoutKind.Sequential)]
public struct GlyphRect
{
    public Matrix4x4 Transform;
    public ushort FontGlyphIndex;
    public int RunPropIndex;

    /// <summary>
    /// Builds a scale-and-translate matrix in the System.Numerics row-vector layout, so x=10, y=20,
    /// w=5, h=8 sends corner (1,1) to (15,28).
    /// </summary>
    public static Matrix4x4 AxisAlignedRect(float x, float y, float w, float h) {
        Matrix4x4 transform = Matrix4x4.Identity;
        transform.M11 = w;
        transform.M22 = h;
        transform.M41 = x;
        transform.M42 = y;
        return transform;
    }


    /// <summary>
    /// Maps the four unit-square corners through Transform and takes their extremes, so a rotated
    /// or sheared glyph still gets an axis-aligned box that encloses it.
    /// </summary>
    public readonly PgRect GetWorldBounds() {
        Vector2 tl = PgMath.TransformPoint(new(0, 0), Transform);
        Vector2 tr = PgMath.TransformPoint(new(1, 0), Transform);
        Vector2 br = PgMath.TransformPoint(new(1, 1), Transform);
        Vector2 bl = PgMath.TransformPoint(new(0, 1), Transform);
        float minX = PgMath.Min(PgMath.Min(tl.X, tr.X), PgMath.Min(br.X, bl.X));
        float minY = PgMath.Min(PgMath.Min(tl.Y, tr.Y), PgMath.Min(br.Y, bl.Y));
        float maxX = PgMath.Max(PgMath.Max(tl.X, tr.X), PgMath.Max(br.X, bl.X));
        float maxY = PgMath.Max(PgMath.Max(tl.Y, tr.Y), PgMath.Max(br.Y, bl.Y));
        return new(minX, minY, maxX-minX, maxY-minY);
    }
    
    public override string ToString() {
        return $"gid:{FontGlyphIndex} rp:{RunPropIndex} xf:{Transform}";
    }
    
}
