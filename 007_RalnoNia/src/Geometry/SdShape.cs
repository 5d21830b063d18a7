using System.Numerics;
using RalnoNia.Memory;

namespace RalnoNia;

public enum SdfShapeType
{
    Rectangle,
    RectangleRounded,
    Circle,
    Triangle,
    Arc,
    Union,
    SmoothUnion,
    Subtract,
    Intersect,
    Expand,
    Transform,
}

/// <summary>
/// One node of a signed-distance shape tree. Leaf shapes are centred on their local origin; a
/// Transform node maps points into its child's space.
/// </summary>
public unsafe struct SdShapeData
{
    public SdfShapeType Type;
    public Vector2 Size;
    /// <summary>Corner radii: top-left, top-right, bottom-right, bottom-left.</summary>
    public Vector4 Radii;
    public float Radius;
    public float Amount;
    public Vector2 A, B, C;
    public SdShapeData* Left;
    public SdShapeData* Right;
    public Matrix3x2 ToLocal;
    public float DistanceScale;

    /// <summary>
    /// The signed distance from p to the shape's outline: negative inside, positive outside.
    /// </summary>
    public readonly float ComputeSd(Vector2 p)
    {
        switch (Type)
        {
        case SdfShapeType.Rectangle:
        {
            Vector2 q = Vector2.Abs(p) - Size * 0.5f;
            return Vector2.Max(q, Vector2.Zero).Length() + MathF.Min(MathF.Max(q.X, q.Y), 0f);
        }
        case SdfShapeType.RectangleRounded:
        {
            // y points down, so p.Y > 0 is the bottom half.
            float r = p.X > 0 ? (p.Y > 0 ? Radii.Z : Radii.Y) : (p.Y > 0 ? Radii.W : Radii.X);
            Vector2 q = Vector2.Abs(p) - Size * 0.5f + new Vector2(r);
            return Vector2.Max(q, Vector2.Zero).Length() + MathF.Min(MathF.Max(q.X, q.Y), 0f) - r;
        }
        case SdfShapeType.Circle:
            return p.Length() - Radius;
        case SdfShapeType.Triangle:
            return TriangleSd(p, A, B, C);
        case SdfShapeType.Arc:
        {
            // A ring of width Amount around Radius, from angle A.X sweeping A.Y radians, with
            // round ends.
            float angle = MathF.Atan2(p.Y, p.X) - A.X;
            angle -= MathF.Floor(angle / (2 * MathF.PI)) * 2 * MathF.PI;
            if (angle <= A.Y)
                return MathF.Abs(p.Length() - Radius) - Amount * 0.5f;
            Vector2 start = new(MathF.Cos(A.X) * Radius, MathF.Sin(A.X) * Radius);
            Vector2 end = new(MathF.Cos(A.X + A.Y) * Radius, MathF.Sin(A.X + A.Y) * Radius);
            return MathF.Min((p - start).Length(), (p - end).Length()) - Amount * 0.5f;
        }
        case SdfShapeType.Union:
            return MathF.Min(Left->ComputeSd(p), Right->ComputeSd(p));
        case SdfShapeType.SmoothUnion:
        {
            float d1 = Left->ComputeSd(p), d2 = Right->ComputeSd(p);
            float h = PgMath.Clamp(0.5f + 0.5f * (d2 - d1) / Amount, 0f, 1f);
            return PgMath.Lerp(d2, d1, h) - Amount * h * (1f - h);
        }
        case SdfShapeType.Subtract:
            return MathF.Max(Left->ComputeSd(p), -Right->ComputeSd(p));
        case SdfShapeType.Intersect:
            return MathF.Max(Left->ComputeSd(p), Right->ComputeSd(p));
        case SdfShapeType.Expand:
            return Left->ComputeSd(p) - Amount;
        case SdfShapeType.Transform:
            return Left->ComputeSd(Vector2.Transform(p, ToLocal)) * DistanceScale;
        default:
            throw new InvalidOperationException($"Unknown shape type {Type}.");
        }
    }

    static float TriangleSd(Vector2 p, Vector2 p0, Vector2 p1, Vector2 p2)
    {
        Vector2 e0 = p1 - p0, e1 = p2 - p1, e2 = p0 - p2;
        Vector2 v0 = p - p0, v1 = p - p1, v2 = p - p2;
        Vector2 pq0 = v0 - e0 * PgMath.Clamp(Vector2.Dot(v0, e0) / Vector2.Dot(e0, e0), 0f, 1f);
        Vector2 pq1 = v1 - e1 * PgMath.Clamp(Vector2.Dot(v1, e1) / Vector2.Dot(e1, e1), 0f, 1f);
        Vector2 pq2 = v2 - e2 * PgMath.Clamp(Vector2.Dot(v2, e2) / Vector2.Dot(e2, e2), 0f, 1f);
        float s = MathF.Sign(e0.X * e2.Y - e0.Y * e2.X);
        float dx = MathF.Min(MathF.Min(pq0.LengthSquared(), pq1.LengthSquared()), pq2.LengthSquared());
        float dy = MathF.Min(MathF.Min(s * (v0.X * e0.Y - v0.Y * e0.X), s * (v1.X * e1.Y - v1.Y * e1.X)), s * (v2.X * e2.Y - v2.Y * e2.X));
        return -MathF.Sqrt(dx) * MathF.Sign(dy);
    }

    /// <summary>
    /// A box around the shape in its own space; exact for leaves, conservative for the rest.
    /// </summary>
    public readonly PgRect ComputeBounds()
    {
        switch (Type)
        {
        case SdfShapeType.Rectangle:
        case SdfShapeType.RectangleRounded:
            return PgRect.FromCenterPoint(Vector2.Zero, Size);
        case SdfShapeType.Circle:
            return PgRect.FromCenterPoint(Vector2.Zero, new Vector2(Radius * 2));
        case SdfShapeType.Arc:
            return PgRect.FromCenterPoint(Vector2.Zero, new Vector2(Radius * 2 + Amount));
        case SdfShapeType.Triangle:
            return PgRect.FromMinMax(Vector2.Min(A, Vector2.Min(B, C)), Vector2.Max(A, Vector2.Max(B, C)));
        case SdfShapeType.Union:
        case SdfShapeType.SmoothUnion:
        {
            PgRect l = Left->ComputeBounds(), r = Right->ComputeBounds();
            return PgRect.FromMinMax(Vector2.Min(l.TopLeft, r.TopLeft), Vector2.Max(l.BottomRight, r.BottomRight));
        }
        case SdfShapeType.Subtract:
            return Left->ComputeBounds();
        case SdfShapeType.Intersect:
            return PgRectExtensions.ClipTo(Left->ComputeBounds(), Right->ComputeBounds());
        case SdfShapeType.Expand:
            return Left->ComputeBounds().Expand(Amount);
        case SdfShapeType.Transform:
        {
            PgRect child = Left->ComputeBounds();
            Matrix3x2.Invert(ToLocal, out Matrix3x2 toParent);
            Vector2 a = Vector2.Transform(child.TopLeft, toParent), b = Vector2.Transform(child.TopRight, toParent);
            Vector2 c = Vector2.Transform(child.BottomRight, toParent), d = Vector2.Transform(child.BottomLeft, toParent);
            return PgRect.FromMinMax(Vector2.Min(Vector2.Min(a, b), Vector2.Min(c, d)), Vector2.Max(Vector2.Max(a, b), Vector2.Max(c, d)));
        }
        default:
            return default;
        }
    }

    public readonly bool StructuralEquals(in SdShapeData other)
    {
        if (Type != other.Type || Size != other.Size || Radii != other.Radii || Radius != other.Radius || Amount != other.Amount ||
            A != other.A || B != other.B || C != other.C || ToLocal != other.ToLocal || DistanceScale != other.DistanceScale)
            return false;
        return SameTree(Left, other.Left) && SameTree(Right, other.Right);
    }

    static bool SameTree(SdShapeData* a, SdShapeData* b) => a == b || (a != null && b != null && a->StructuralEquals(*b));
}

/// <summary>
/// A signed-distance shape: a handle on a shape tree. Building a shape allocates its nodes in the
/// thread's shape arena, which lives for the frame (Gui resets it when a frame starts).
/// </summary>
public unsafe readonly struct SdShape
{
    [ThreadStatic] static ScratchArena arena;

    public readonly SdShapeData* Data;

    public SdShape(SdShapeData* data)
    {
        Data = data;
    }

    public bool IsNull => Data == null;

    internal static void ResetArena()
    {
        if (arena.Data != null) arena.Reset();
    }

    static SdShape New(in SdShapeData data)
    {
        if (arena.Data == null) arena = ScratchArena.Create(AllocationContext.GlobalContext);
        return new SdShape(arena.PushStruct(data));
    }

    public static SdShape Rectangle(Vector2 size) => New(new SdShapeData { Type = SdfShapeType.Rectangle, Size = size });

    public static SdShape Rectangle(PgRect rect) => Rectangle(rect.Size).Move(rect.Center);

    /// <summary>
    /// Radii larger than half the shorter side are clamped to it.
    /// </summary>
    public static SdShape RectangleRounded(Vector2 size, float radius) => RectangleRounded(size, radius, radius, radius, radius);

    public static SdShape RectangleRounded(Vector2 size, float topLeft, float topRight, float bottomRight, float bottomLeft)
    {
        float max = MathF.Max(0f, MathF.Min(size.X, size.Y) * 0.5f);
        var radii = Vector4.Clamp(new Vector4(topLeft, topRight, bottomRight, bottomLeft), Vector4.Zero, new Vector4(max));
        return New(new SdShapeData { Type = SdfShapeType.RectangleRounded, Size = size, Radii = radii });
    }

    public static SdShape Circle(float radius) => New(new SdShapeData { Type = SdfShapeType.Circle, Radius = radius });

    public static SdShape Triangle(Vector2 a, Vector2 b, Vector2 c) => New(new SdShapeData { Type = SdfShapeType.Triangle, A = a, B = b, C = c });

    /// <summary>
    /// A ring of the given thickness at radius, starting at start and sweeping clockwise (y down)
    /// by sweep.
    /// </summary>
    public static SdShape Arc(float radius, float thickness, Angle start, Angle sweep) =>
        New(new SdShapeData { Type = SdfShapeType.Arc, Radius = radius, Amount = thickness, A = new Vector2(start.Radians, sweep.Radians) });

    /// <summary>
    /// Shape a at positionA with b at positionB cut out. The result is centred on positionA, which
    /// is written to center.
    /// </summary>
    public static SdShape Subtract(Vector2 positionA, SdShape a, Vector2 positionB, SdShape b, ref Vector2 center)
    {
        center = positionA;
        return a.Subtract(b.Move(positionB - positionA));
    }

    SdShape Combine(SdfShapeType type, SdShape other, float amount = 0f) =>
        New(new SdShapeData { Type = type, Left = Data, Right = other.Data, Amount = amount });

    public SdShape Union(SdShape other) => Combine(SdfShapeType.Union, other);
    public SdShape SmoothUnion(SdShape other, float smoothness) => Combine(SdfShapeType.SmoothUnion, other, MathF.Max(smoothness, 1e-4f));
    public SdShape Subtract(SdShape other) => Combine(SdfShapeType.Subtract, other);
    public SdShape Intersect(SdShape other) => Combine(SdfShapeType.Intersect, other);

    /// <summary>
    /// Grows the outline outwards by amount; a negative amount shrinks it.
    /// </summary>
    public SdShape Expand(float amount) => New(new SdShapeData { Type = SdfShapeType.Expand, Left = Data, Amount = amount });

    public SdShape Move(Vector2 offset) =>
        New(new SdShapeData { Type = SdfShapeType.Transform, Left = Data, ToLocal = Matrix3x2.CreateTranslation(-offset), DistanceScale = 1f });

    /// <summary>
    /// Applies the 2D affine part of the matrix, over its w at the origin as points are (a
    /// perspective scope's matrix maps the plane through w). Distances are scaled by the mean axis
    /// scale, so they stay close to screen distances under uniform scaling.
    /// </summary>
    public SdShape Transform(in Matrix4x4 m)
    {
        var toParent = new Matrix3x2(m.M11, m.M12, m.M21, m.M22, m.M41, m.M42) * (1f / m.M44);
        if (!Matrix3x2.Invert(toParent, out Matrix3x2 toLocal))
            toLocal = Matrix3x2.CreateTranslation(float.MaxValue, float.MaxValue);
        float scale = MathF.Sqrt(MathF.Abs(toParent.GetDeterminant()));
        return New(new SdShapeData { Type = SdfShapeType.Transform, Left = Data, ToLocal = toLocal, DistanceScale = scale });
    }

    public float ComputeSd(Vector2 p) => Data->ComputeSd(p);

    public PgRect ComputeBounds() => Data->ComputeBounds();

    /// <summary>
    /// The size of a box centred on the shape's origin that holds the whole shape, plus padding.
    /// </summary>
    public Vector2 ComputeFullSizeApproximation(Vector2 padding)
    {
        PgRect b = Data->ComputeBounds();
        Vector2 extent = Vector2.Max(Vector2.Abs(b.TopLeft), Vector2.Abs(b.BottomRight));
        return extent * 2 + padding;
    }

    public bool StructuralEquals(SdShape other) => Data == other.Data || (Data != null && other.Data != null && Data->StructuralEquals(*other.Data));

    public static SdShape operator +(SdShape shape, Vector2 offset) => shape.Move(offset);
    public static SdShape operator *(SdShape shape, Matrix4x4 m) => shape.Transform(in m);
    public static explicit operator SdShapeData*(SdShape shape) => shape.Data;
}
