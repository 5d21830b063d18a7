/*
 * Holds an axis-aligned rectangle as its top-left corner and size, with y pointing down, plus the
 * edge, corner and centre views derived from those four floats. Edge setters and Expand change the
 * size so that the edges not named stay put. Transform maps the four corners through
 * PgMath.TransformPoint and keeps their bounding box. The extension class clips one rect to
 * another.
 */
using System.Numerics;

namespace RalnoNia;

/// <summary>
/// An axis-aligned rectangle: top-left corner and size, y pointing down.
/// </summary>
public struct PgRect : IEquatable<PgRect>
{
    public float X, Y, Width, Height;

    public PgRect(float x, float y, float width, float height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public PgRect(Vector2 position, Vector2 size) : this(position.X, position.Y, size.X, size.Y) { }

    /// <summary>
    /// The point is the centre: centre (10, 10) with width 4 and height 6 gives X = 8, Y = 7.
    /// </summary>
    public PgRect(Vector2 center, float width, float height) : this(center.X - width * 0.5f, center.Y - height * 0.5f, width, height) { }

    public static PgRect FromCenterPoint(Vector2 center, Vector2 size) => new(center - size * 0.5f, size);

    /// <summary>
    /// Size is max minus min with no reordering, so a max left of or above min yields a negative
    /// width or height.
    /// </summary>
    public static PgRect FromMinMax(Vector2 min, Vector2 max) => new(min, max - min);

    public Vector2 Position { readonly get => new(X, Y); set { X = value.X; Y = value.Y; } }
    public Vector2 Size { readonly get => new(Width, Height); set { Width = value.X; Height = value.Y; } }

    /// <summary>The edges; setting one moves that edge alone, the opposite edge stays.</summary>
    public float Left { readonly get => X; set { Width += X - value; X = value; } }
    /// <summary>
    /// Example: Y = 10, Height = 20; setting Top to 5 gives Y = 5, Height = 25, so Bottom stays 30.
    /// </summary>
    public float Top { readonly get => Y; set { Height += Y - value; Y = value; } }
    public float Right { readonly get => X + Width; set => Width = value - X; }
    public float Bottom { readonly get => Y + Height; set => Height = value - Y; }
    public readonly float XMin => X;
    public readonly float YMin => Y;
    public readonly float XMax => X + Width;
    public readonly float YMax => Y + Height;

    public readonly Vector2 Center => new(X + Width * 0.5f, Y + Height * 0.5f);
    public readonly Vector2 TopLeft => new(X, Y);
    public readonly Vector2 TL => TopLeft;
    public readonly Vector2 BR => BottomRight;
    public readonly Vector2 TopCenter => new(X + Width * 0.5f, Y);
    public readonly Vector2 TopRight => new(X + Width, Y);
    public readonly Vector2 LeftCenter => new(X, Y + Height * 0.5f);
    public readonly Vector2 RightCenter => new(X + Width, Y + Height * 0.5f);
    public readonly Vector2 BottomLeft => new(X, Y + Height);
    public readonly Vector2 BottomCenter => new(X + Width * 0.5f, Y + Height);
    public readonly Vector2 BottomRight => new(X + Width, Y + Height);

    /// <summary>
    /// Grows the rect by the amount on every side; a negative amount shrinks it.
    /// </summary>
    public readonly PgRect Expand(float amount) => Expand(amount, amount, amount, amount);

    /// <summary>
    /// x pads both left and right, y pads both top and bottom.
    /// </summary>
    public readonly PgRect Expand(float x, float y) => Expand(x, x, y, y);

    /// <summary>
    /// Sides in the order left, right, top, bottom, as in the vertex UV setters.
    /// </summary>
    public readonly PgRect Expand(float left, float right, float top, float bottom) =>
        new(X - left, Y - top, Width + left + right, Height + top + bottom);

    /// <summary>Shrinks the rect by left and right pixels from its sides.</summary>
    public readonly PgRect HorizontalPadding(float left, float right) => Expand(-left, -right, 0f, 0f);

    public readonly PgRect AddPosition(Vector2 offset) => new(X + offset.X, Y + offset.Y, Width, Height);

    /// <summary>
    /// Half-open: the left and top edges count as inside, the right and bottom edges do not, so a
    /// rect of zero width or height contains no point.
    /// </summary>
    public readonly bool Contains(Vector2 point) => point.X >= X && point.Y >= Y && point.X < X + Width && point.Y < Y + Height;

    /// <summary>
    /// Strict comparisons, so rects that only share an edge do not overlap.
    /// </summary>
    public readonly bool Overlaps(PgRect other) => X < other.Right && other.X < Right && Y < other.Bottom && other.Y < Bottom;

    /// <summary>
    /// The bounding box of the four corners after the transform.
    /// </summary>
    public static PgRect Transform(ref PgRect rect, ref Matrix4x4 transform)
    {
        // Each corner gets the perspective divide; under rotation the result is the enclosing box,
        // e.g. a 2 x 2 square turned 45 degrees gives a box about 2.83 wide.
        Vector2 a = PgMath.TransformPoint(rect.TopLeft, in transform);
        Vector2 b = PgMath.TransformPoint(rect.TopRight, in transform);
        Vector2 c = PgMath.TransformPoint(rect.BottomRight, in transform);
        Vector2 d = PgMath.TransformPoint(rect.BottomLeft, in transform);
        return FromMinMax(Vector2.Min(Vector2.Min(a, b), Vector2.Min(c, d)), Vector2.Max(Vector2.Max(a, b), Vector2.Max(c, d)));
    }

    public static PgRect Transform(PgRect rect, Matrix4x4 transform) => Transform(ref rect, ref transform);

    public static PgRect operator *(PgRect rect, Matrix4x4 transform) => Transform(ref rect, ref transform);
    /// <summary>
    /// Both operand orders apply the same transform to the rect; the order is not a matrix product.
    /// </summary>
    public static PgRect operator *(Matrix4x4 transform, PgRect rect) => Transform(ref rect, ref transform);

    /// <summary>
    /// Exact float comparison, so rects that differ by rounding are unequal.
    /// </summary>
    public readonly bool Equals(PgRect other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
    public override readonly bool Equals(object obj) => obj is PgRect other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
    public static bool operator ==(PgRect a, PgRect b) => a.Equals(b);
    public static bool operator !=(PgRect a, PgRect b) => !a.Equals(b);
    public override readonly string ToString() => $"({X:0.##}, {Y:0.##}, {Width:0.##} x {Height:0.##})";
}

public static class PgRectExtensions
{
    /// <summary>
    /// The part of rect inside clip. Rects that don't overlap give a zero size at the nearest edge.
    /// </summary>
    public static PgRect ClipTo(in PgRect clip, in PgRect rect)
    {
        // Keeps the larger top-left and the smaller bottom-right. Clip (0, 0, 10, 10) with rect
        // (8, 8, 5, 5) gives (8, 8, 2, 2); rect (20, 0, 5, 5) gives x0 = 20, x1 = 10, so width 0
        // at x = 20.
        float x0 = MathF.Max(clip.X, rect.X), y0 = MathF.Max(clip.Y, rect.Y);
        float x1 = MathF.Min(clip.Right, rect.Right), y1 = MathF.Min(clip.Bottom, rect.Bottom);
        return new PgRect(x0, y0, MathF.Max(0f, x1 - x0), MathF.Max(0f, y1 - y0));
    }

    /// <summary>
    /// Extension form: the rect comes first and the arguments are swapped into the clip-first
    /// overload.
    /// </summary>
    public static PgRect ClipTo(this PgRect rect, PgRect clip) => ClipTo(in clip, in rect);
}
