/*
 * Holds colours as float RGBA and packed bytes, with channel-wise arithmetic and conversions
 * between the two. InterpolateHsv, InterpolateHsl and InterpolateHcl convert both ends into a
 * polar space with ToHsv, ToHsl or ToLab. They blend there, taking the hue through LerpHue, and
 * convert back. Hues are fractions of a turn in 0..1 throughout, which Hue, LerpHue and FromChroma
 * all rely on. PgUvRect is a plain texture-coordinate rectangle.
 */
using System.Numerics;
using System.Runtime.InteropServices;

namespace RalnoNia;

/// <summary>
/// A linear RGBA colour in floats, 0 - 1 per channel.
/// </summary>
public struct PgColor : IEquatable<PgColor>
{
    public float R, G, B, A;

    public static readonly PgColor White = new(1, 1, 1, 1);
    public static readonly PgColor Black = new(0, 0, 0, 1);
    public static readonly PgColor TransparentWhite = new(1, 1, 1, 0);
    public static readonly PgColor TransparentBlack = new(0, 0, 0, 0);

    public PgColor(float r, float g, float b, float a = 1f)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    public PgColor(Vector3 rgb, float a) : this(rgb.X, rgb.Y, rgb.Z, a) { }

    /// <summary>
    /// The colour's RGB with a new alpha.
    /// </summary>
    public PgColor(PgColor color, float a) : this(color.R, color.G, color.B, a) { }

    public Vector3 RGB
    {
        readonly get => new(R, G, B);
        set { R = value.X; G = value.Y; B = value.Z; }
    }

    public readonly PgColor WithAlpha(float a) => new(R, G, B, a);

    /// <summary>
    /// t is not clamped, so values outside 0..1 extrapolate past either colour.
    /// </summary>
    public static PgColor Lerp(PgColor a, PgColor b, float t) =>
        new(a.R + (b.R - a.R) * t, a.G + (b.G - a.G) * t, a.B + (b.B - a.B) * t, a.A + (b.A - a.A) * t);

    public static PgColor operator *(PgColor a, PgColor b) => new(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
    public static PgColor operator *(PgColor a, float f) => new(a.R * f, a.G * f, a.B * f, a.A * f);
    public static PgColor operator +(PgColor a, PgColor b) => new(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);

    /// <summary>
    /// Interpolates hue, saturation and value; the hue takes the shorter way round.
    /// </summary>
    public static PgColor InterpolateHsv(PgColor a, PgColor b, float t)
    {
        // From red (hue 0) to blue (hue 2/3), the hue difference 2/3 wraps to -1/3. At t = 0.5
        // that gives -1/6, which becomes 5/6 (magenta).
        Vector3 ha = ToHsv(a), hb = ToHsv(b);
        return FromHsv(LerpHue(ha.X, hb.X, t), ha.Y + (hb.Y - ha.Y) * t, ha.Z + (hb.Z - ha.Z) * t, a.A + (b.A - a.A) * t);
    }

    public static PgColor InterpolateHsl(PgColor a, PgColor b, float t)
    {
        Vector3 ha = ToHsl(a), hb = ToHsl(b);
        return FromHsl(LerpHue(ha.X, hb.X, t), ha.Y + (hb.Y - ha.Y) * t, ha.Z + (hb.Z - ha.Z) * t, a.A + (b.A - a.A) * t);
    }

    /// <summary>
    /// Interpolates in the polar form of CIE Lab (hue, chroma, lightness).
    /// </summary>
    public static PgColor InterpolateHcl(PgColor a, PgColor b, float t)
    {
        Vector3 la = ToLab(a), lb = ToLab(b);
        // Chroma is the length of the a-b vector. Hue is its angle divided by a full turn, wrapped
        // into 0..1 before blending.
        float ca = MathF.Sqrt(la.Y * la.Y + la.Z * la.Z), cb = MathF.Sqrt(lb.Y * lb.Y + lb.Z * lb.Z);
        float hueA = MathF.Atan2(la.Z, la.Y) / (2 * MathF.PI), hueB = MathF.Atan2(lb.Z, lb.Y) / (2 * MathF.PI);
        float h = LerpHue(hueA - MathF.Floor(hueA), hueB - MathF.Floor(hueB), t) * 2 * MathF.PI;
        float c = ca + (cb - ca) * t, l = la.X + (lb.X - la.X) * t;
        return FromLab(new Vector3(l, c * MathF.Cos(h), c * MathF.Sin(h)), a.A + (b.A - a.A) * t);
    }

    static float LerpHue(float a, float b, float t)
    {
        // Folding the difference into -0.5..0.5 takes the shorter way round. The final floor wraps
        // the result back into 0..1.
        float d = b - a;
        if (d > 0.5f) d -= 1f;
        if (d < -0.5f) d += 1f;
        float h = a + d * t;
        return h - MathF.Floor(h);
    }

    static Vector3 ToHsv(PgColor c)
    {
        float max = MathF.Max(c.R, MathF.Max(c.G, c.B)), min = MathF.Min(c.R, MathF.Min(c.G, c.B)), d = max - min;
        // Black has max 0, so its saturation is set to 0 instead of dividing by zero.
        return new Vector3(Hue(c, max, d), max == 0 ? 0 : d / max, max);
    }

    static Vector3 ToHsl(PgColor c)
    {
        float max = MathF.Max(c.R, MathF.Max(c.G, c.B)), min = MathF.Min(c.R, MathF.Min(c.G, c.B)), d = max - min;
        float l = (max + min) * 0.5f;
        // The d == 0 guard also covers lightness 0 or 1 for in-range channels, where the
        // denominator would be zero.
        float s = d == 0 ? 0 : d / (1 - MathF.Abs(2 * l - 1));
        return new Vector3(Hue(c, max, d), s, l);
    }

    static float Hue(PgColor c, float max, float d)
    {
        if (d == 0) return 0;
        // The largest channel picks the sixth of the circle. Pure green (0, 1, 0) gives 2 + 0,
        // then 2 / 6 = 1/3.
        float h = max == c.R ? (c.G - c.B) / d : max == c.G ? 2 + (c.B - c.R) / d : 4 + (c.R - c.G) / d;
        h /= 6f;
        // Negative sectors wrap: magenta (1, 0, 1) gives -1, then -1/6, then 5/6.
        return h - MathF.Floor(h);
    }

    static PgColor FromHsv(float h, float s, float v, float a)
    {
        // In HSV, chroma is v * s and the smallest channel is v minus the chroma.
        return FromChroma(h, v * s, v - v * s, a);
    }

    static PgColor FromHsl(float h, float s, float l, float a)
    {
        float c = (1 - MathF.Abs(2 * l - 1)) * s;
        return FromChroma(h, c, l - c * 0.5f, a);
    }

    static PgColor FromChroma(float h, float c, float m, float a)
    {
        // hp picks the sector and x is the middle channel. At h = 1, hp = 6 falls to the last case
        // with x = 0, giving pure red again.
        float hp = h * 6f, x = c * (1 - MathF.Abs(hp % 2f - 1));
        (float r, float g, float b) = (int)hp switch
        {
            0 => (c, x, 0f),
            1 => (x, c, 0f),
            2 => (0f, c, x),
            3 => (0f, x, c),
            4 => (x, 0f, c),
            _ => (c, 0f, x),
        };
        return new PgColor(r + m, g + m, b + m, a);
    }

    static Vector3 ToLab(PgColor c)
    {
        // Linear RGB goes to CIE XYZ through the sRGB matrix. Dividing by the D65 white point
        // makes white come out as (1, 1, 1).
        var xyz = new Vector3(
            0.4124f * c.R + 0.3576f * c.G + 0.1805f * c.B,
            0.2126f * c.R + 0.7152f * c.G + 0.0722f * c.B,
            0.0193f * c.R + 0.1192f * c.G + 0.9505f * c.B) / new Vector3(0.95047f, 1f, 1.08883f);
        // Cube root above the threshold, a straight line below it, so very dark colours avoid the
        // steep cube root.
        static float F(float t) => t > 0.008856f ? MathF.Cbrt(t) : 7.787f * t + 16f / 116f;
        float fx = F(xyz.X), fy = F(xyz.Y), fz = F(xyz.Z);
        return new Vector3(116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz));
    }

    static PgColor FromLab(Vector3 lab, float a)
    {
        float fy = (lab.X + 16) / 116, fx = fy + lab.Y / 500, fz = fy - lab.Z / 200;
        // This inverts F above, cubing where the cube was above the threshold and undoing the line
        // below it.
        static float F(float t) => t * t * t > 0.008856f ? t * t * t : (t - 16f / 116f) / 7.787f;
        float x = F(fx) * 0.95047f, y = F(fy), z = F(fz) * 1.08883f;
        // Colours outside the RGB range come back with channels below 0 or above 1. They are not
        // clamped here, but converting to PgColor4B clamps them.
        return new PgColor(
            3.2406f * x - 1.5372f * y - 0.4986f * z,
            -0.9689f * x + 1.8758f * y + 0.0415f * z,
            0.0557f * x - 0.2040f * y + 1.0570f * z, a);
    }

    /// <summary>
    /// Going through bytes loses precision, so converting there and back need not give the same
    /// floats.
    /// </summary>
    public static implicit operator PgColor4B(PgColor c) => new(c);
    public static explicit operator PgColor(PgColor4B c) => new(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
    /// <summary>A colour written as 0xRRGGBBAA.</summary>
    public static explicit operator PgColor(uint rgba) =>
        new((rgba >> 24) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
    public static implicit operator Vector4(PgColor c) => new(c.R, c.G, c.B, c.A);

    /// <summary>
    /// Channels are compared exactly, so a colour with a NaN channel never equals itself.
    /// </summary>
    public readonly bool Equals(PgColor other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override readonly bool Equals(object obj) => obj is PgColor other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
    public static bool operator ==(PgColor a, PgColor b) => a.Equals(b);
    public static bool operator !=(PgColor a, PgColor b) => !a.Equals(b);
    public override readonly string ToString() => $"rgba({R:0.###}, {G:0.###}, {B:0.###}, {A:0.###})";
}

/// <summary>
/// A colour packed in four bytes, as vertices carry it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PgColor4B : IEquatable<PgColor4B>
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps the four bytes in R, G, B, A order with no padding.
    /// </summary>
    public byte R, G, B, A;

    public PgColor4B(byte r, byte g, byte b, byte a)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    /// <summary>
    /// Channels are clamped to 0 - 1 and rounded to the nearest byte.
    /// </summary>
    public PgColor4B(PgColor c)
    {
        R = ToByte(c.R);
        G = ToByte(c.G);
        B = ToByte(c.B);
        A = ToByte(c.A);
    }

    /// <summary>
    /// MathF.Round rounds halves to even: 0.5 gives 127.5, which becomes 128.
    /// </summary>
    static byte ToByte(float v) => (byte)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f);

    public readonly bool Equals(PgColor4B other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override readonly bool Equals(object obj) => obj is PgColor4B other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
    public static bool operator ==(PgColor4B a, PgColor4B b) => a.Equals(b);
    public static bool operator !=(PgColor4B a, PgColor4B b) => !a.Equals(b);
}

/// <summary>
/// A rectangle in texture coordinates.
/// </summary>
public struct PgUvRect
{
    public float Left, Right, Top, Bottom;

    /// <summary>
    /// The whole texture, from 0 to 1 on both axes.
    /// </summary>
    public static readonly PgUvRect Full = new(0, 1, 0, 1);

    public PgUvRect(float left, float right, float top, float bottom)
    {
        Left = left;
        Right = right;
        Top = top;
        Bottom = bottom;
    }
}
