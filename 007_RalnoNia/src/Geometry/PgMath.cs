using System.Numerics;

namespace RalnoNia;

/// <summary>
/// Float math in one place, and the plane-transform helpers the GUI's 2D-on-3D transforms use.
/// Matrices follow System.Numerics: row vectors, multiplied left to right.
/// </summary>
public static class PgMath
{
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Min(float a, float b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static float Abs(float v) => MathF.Abs(v);
    public static float Sqrt(float v) => MathF.Sqrt(v);
    public static float Round(float v) => MathF.Round(v);
    public static float Ceiling(float v) => MathF.Ceiling(v);
    public static float Floor(float v) => MathF.Floor(v);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Lerp(float a, float b, float t) => a + (b - a) * t;

    public static float Smoothstep(float edge0, float edge1, float x)
    {
        float t = Clamp((x - edge0) / (edge1 - edge0), 0f, 1f);
        return t * t * (3f - 2f * t);
    }

    /// <summary>
    /// Maps a point of the z = 0 plane, with the perspective divide.
    /// </summary>
    public static Vector2 TransformPoint(Vector2 p, in Matrix4x4 m)
    {
        float x = p.X * m.M11 + p.Y * m.M21 + m.M41;
        float y = p.X * m.M12 + p.Y * m.M22 + m.M42;
        float w = p.X * m.M14 + p.Y * m.M24 + m.M44;
        return w == 1f ? new Vector2(x, y) : new Vector2(x / w, y / w);
    }

    /// <summary>
    /// A delta taken at position: under perspective the same delta maps differently by place.
    /// </summary>
    public static Vector2 TransformDelta(Vector2 delta, Vector2 position, in Matrix4x4 m)
    {
        return TransformPoint(position + delta, in m) - TransformPoint(position, in m);
    }

    /// <summary>
    /// How long one unit along x and along y becomes at the point.
    /// </summary>
    public static Vector2 ComputeAxisScalesAt(in Matrix4x4 m, Vector2 p)
    {
        Vector2 o = TransformPoint(p, in m);
        return new Vector2((TransformPoint(p + Vector2.UnitX, in m) - o).Length(), (TransformPoint(p + Vector2.UnitY, in m) - o).Length());
    }

    /// <summary>
    /// Inverts the mapping of the z = 0 plane (the 3x3 homography in rows and columns 1, 2, 4), so
    /// screen points map back onto the plane. False when it can't be inverted.
    /// </summary>
    public static bool InvertPlaneTransform(in Matrix4x4 m, out Matrix4x4 inverse)
    {
        float a = m.M11, b = m.M12, c = m.M14;
        float d = m.M21, e = m.M22, f = m.M24;
        float g = m.M41, h = m.M42, i = m.M44;
        float det = a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        if (MathF.Abs(det) < 1e-12f || float.IsNaN(det))
        {
            inverse = default;
            return false;
        }
        float s = 1f / det;
        inverse = new Matrix4x4
        {
            M11 = (e * i - f * h) * s, M12 = (c * h - b * i) * s, M14 = (b * f - c * e) * s,
            M21 = (f * g - d * i) * s, M22 = (a * i - c * g) * s, M24 = (c * d - a * f) * s,
            M41 = (d * h - e * g) * s, M42 = (b * g - a * h) * s, M44 = (a * e - b * d) * s,
            M33 = 1f,
        };
        return true;
    }

    /// <summary>
    /// A perspective seen from distance in front of the z = 0 plane: w = 1 - z / distance.
    /// </summary>
    public static Matrix4x4 CreatePlanePerspective(float distance)
    {
        Matrix4x4 m = Matrix4x4.Identity;
        m.M34 = -1f / distance;
        return m;
    }
}

/// <summary>
/// An angle, stored in radians.
/// </summary>
public readonly struct Angle
{
    public readonly float Radians;

    Angle(float radians) => Radians = radians;

    public float Degrees => Radians * (180f / MathF.PI);
    public static Angle FromRadians(float radians) => new(radians);
    public static Angle FromDegrees(float degrees) => new(degrees * (MathF.PI / 180f));
}
