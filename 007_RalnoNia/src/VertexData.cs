/*
 * Builds vertex data for drawing. PgVertex is a fixed 32-byte vertex. PgVertexQuad groups four of
 * them in TL, TR, BR, BL order and fills their positions, UVs and colors. VertexPlane describes a
 * width-by-height block of vertices behind a pointer. Quad constructors start from zeroed fields
 * and then call the same setters the Set overloads use, so any attribute not passed stays zero.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace RalnoNia;

public struct PgVertexQuad {
    /// <summary>
    /// Four 32-byte vertices, or 128 bytes.
    /// </summary>
    public const int Size = PgVertex.Size*4;
    public PgVertex TL, TR,
                    BR, BL;

    /// <summary>
    /// Clamps each corner separately into rect, so a corner at x 120 against a 0 to 100 rect moves
    /// to 100. Only positions change; Uv and Col keep their values.
    /// </summary>
    public void ClipTo(PgRect rect) {
        float minX = rect.XMin,
              maxX = rect.XMax,
              minY = rect.YMin,
              maxY = rect.YMax;
        
        TR.Pos.X = PgMath.Clamp(TR.Pos.X, minX, maxX);
        TL.Pos.X = PgMath.Clamp(TL.Pos.X, minX, maxX);
        BR.Pos.X = PgMath.Clamp(BR.Pos.X, minX, maxX);
        BL.Pos.X = PgMath.Clamp(BL.Pos.X, minX, maxX);

        TR.Pos.Y = PgMath.Clamp(TR.Pos.Y, minY, maxY);
        TL.Pos.Y = PgMath.Clamp(TL.Pos.Y, minY, maxY);
        BR.Pos.Y = PgMath.Clamp(BR.Pos.Y, minY, maxY);
        BL.Pos.Y = PgMath.Clamp(BL.Pos.Y, minY, maxY);

    }
    
    public PgVertexQuad(in PgColor color, in PgUvRect uv) : this() {
        SetUv(uv);
        SetColor(color);
    }
    
    public PgVertexQuad(in PgColor color, in Vector2 uv) : this() {
        SetUv(uv);
        SetColor(color);
    }
    
    public PgVertexQuad(in PgRect rect, in PgColor color, in PgUvRect uv) : this() {
        SetRect(rect);
        SetUv(uv);
        SetColor(color);
    }
    public PgVertexQuad(in PgRect rect, in PgColor color, in Vector2 uv) : this() {
        SetRect(rect);
        SetUv(uv);
        SetColor(color);
    }
    public PgVertexQuad(in PgRect rect, in PgColor color) : this() {
        SetRect(rect);
        SetColor(color);
    }


    public void Set(in PgColor color, in PgUvRect uv) {
        SetUv(uv);
        SetColor(color);
    }
    
    public void Set(in PgColor color, in Vector2 uv) {
        SetUv(uv);
        SetColor(color);
    }
    
    public void Set(in PgRect rect, in PgColor color, in PgUvRect uv) {
        SetRect(rect);
        SetUv(uv);
        SetColor(color);
    }
    public void Set(in PgRect rect, in PgColor color, in Vector2 uv) {
        SetRect(rect);
        SetUv(uv);
        SetColor(color);
    }
    public void Set(in PgRect rect, in PgColor color) {
        SetRect(rect);
        SetColor(color);
    }
    public void Set(in PgRect rect, in PgColor4B color) {
        SetRect(rect);
        SetColor(color);
    }
    
    
    /// <summary>
    /// Smaller y is the top: TL and TR take YMin, and BR and BL take YMax.
    /// </summary>
    public void SetRect(in PgRect rect) {
        float minX = rect.XMin,
            maxX = rect.XMax,
            minY = rect.YMin,
            maxY = rect.YMax;
        TL.Pos = new(minX, minY);
        TR.Pos = new(maxX, minY);
        BR.Pos = new(maxX, maxY);
        BL.Pos = new(minX, maxY);
    }
    
    public void SetCorners(in Vector2 tl, in Vector2 tr, in Vector2 br, in Vector2 bl) {
        TL.Pos = tl;
        TR.Pos = tr;
        BR.Pos = br;
        BL.Pos = bl;
    }
    
    /// <summary>
    /// Converts to PgColor4B once and writes the packed color to all four corners.
    /// </summary>
    public void SetColor(in PgColor color) {
        PgColor4B conv = color;
        TL.Col = conv;
        TR.Col = conv;
        BR.Col = conv;
        BL.Col = conv;
    }
    public void SetColor(in PgColor4B color) {
        TL.Col = color;
        TR.Col = color;
        BR.Col = color;
        BL.Col = color;
    }

    public void SetUv(in Vector2 uv) {
        TL.Uv = uv;
        TR.Uv = uv;
        BR.Uv = uv;
        BL.Uv = uv;
    }
    
    /// <summary>
    /// Left and Right fill the X of the left and right corners, and Top and Bottom fill the Y of
    /// the upper and lower ones, matching the corner layout of SetRect.
    /// </summary>
    public void SetUv(in PgUvRect uv) {
        TL.Uv.X = uv.Left;
        TR.Uv.X = uv.Right;
        BR.Uv.X = uv.Right;
        BL.Uv.X = uv.Left;
        
        TL.Uv.Y = uv.Top;
        TR.Uv.Y = uv.Top;
        BR.Uv.Y = uv.Bottom;
        BL.Uv.Y = uv.Bottom;
    }
    
    public void SetUv(in float left, in float right, in float top, in float bottom) {
        TL.Uv.X = left;
        TR.Uv.X = right;
        BR.Uv.X = right;
        BL.Uv.X = left;

        TL.Uv.Y = top;
        TR.Uv.Y = top;
        BR.Uv.Y = bottom;
        BL.Uv.Y = bottom;

    }
    
        /// <summary>
        /// Offsets both ends by half of lineWidth along the normal (-v.Y, v.X). From (0,0) to
        /// (10,0) at width 4, the normal is (0,2), giving TL=(10,2), BL=(10,-2), TR=(0,2) and
        /// BR=(0,-2). Equal endpoints give a zero vector, which Normalize turns into NaN positions.
        /// </summary>
        public void MakeLine (in Vector2 from, in Vector2 to, in PgColor color, in float lineWidth) {
        Vector2 v = (to - from);
        v = Vector2.Normalize(new Vector2(-(v).Y, v.X)) * lineWidth * 0.5f;
        SetColor(color);
        TL.Pos = to + v;
        BL.Pos = to - v;
        TR.Pos = from + v;
        BR.Pos = from - v; 
    }
    /// <summary>
    /// Same geometry as the overload above, with the given UV rectangle spread over the corners
    /// first.
    /// </summary>
    public void MakeLine (in Vector2 from, in Vector2 to, in PgColor color, in PgUvRect uv, in float lineWidth) {
        Vector2 v = (to - from);
        v = Vector2.Normalize(new Vector2(-(v).Y, v.X)) * lineWidth * 0.5f;
        SetUv(uv);
        SetColor(color);
        TL.Pos = to + v;
        BL.Pos = to - v;
        TR.Pos = from + v;
        BR.Pos = from - v;
    }
}
/// <summary>
/// Only holds the pointer and the dimensions; it allocates and frees nothing.
/// </summary>
public struct VertexPlane {
    public unsafe readonly PgVertex* Data;
    public readonly int Width;
    public readonly int Height;
    public unsafe VertexPlane(PgVertex* data, int width, int height) {
        Data = data;
        Width = width;
        Height = height;
    }
}
/// <summary>
/// A 32-byte vertex with Pos (Vector2), Uv (Vector2), and Color (<see cref="PgColor4B"/>) attributes
/// </summary>
/// <param name="Pos">Position</param>
/// <param name="Uv">UV Coordinate</param>
/// <param name="Col">Color</param>
[StructLayout(LayoutKind.Explicit, Pack = 1)]
public struct PgVertex : IEquatable<PgVertex> {
    /// <summary>
    /// Matches the explicit offsets below, whose last field ends at byte 32.
    /// </summary>
    public const int Size = 32;
    [FieldOffset(0)]  public Vector2 Pos;
    [FieldOffset(8)]  public Vector2 Uv;
    [FieldOffset(16)] public PgColor4B Col;
    /// <summary>
    /// The three Reserved ints pad the vertex from byte 20 to byte 32.
    /// </summary>
    [FieldOffset(20)] public int Reserved0;       // 20 (4)
    [FieldOffset(24)] public int Reserved1;       // 24 (4)
    [FieldOffset(28)] public int Reserved2;       // 28 (4)

    public void Set(in Vector2 pos, in Vector2 uv, in PgColor color) {
        Pos = pos;
        Uv = uv;
        Col = new(color);
    }
    public void Set(in Vector2 pos, in PgColor color) {
        Pos = pos;
        Col = new(color);
    }


    /// <summary>
    /// Compares every field, Reserved ones included, so vertices that differ only in padding are
    /// unequal.
    /// </summary>
    public bool Equals(PgVertex other) {
        return Pos == other.Pos && Col == other.Col && Uv == other.Uv && 
               Reserved1 == other.Reserved1 && Reserved2 == other.Reserved2 && 
               Reserved0 == other.Reserved0;
    }
    
    public override int GetHashCode() {
        return HashCode.Combine(Pos, Col, Uv, Reserved0, Reserved1, Reserved2);
    }

    public static bool operator ==(PgVertex left, PgVertex right) {
        return left.Equals(right);
    }

    public static bool operator !=(PgVertex left, PgVertex right) {
        return !left.Equals(right);
    }
    
    public override string ToString() {
        return $"{Pos}, {(PgColor)Col}, {Uv}";
    }

    /// <summary>
    /// Throws on every call, so comparisons go through ==, != or the IEquatable Equals.
    /// </summary>
    public override bool Equals(object? obj) {
        throw new Exception("Bad idea");
    }
}
