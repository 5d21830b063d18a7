/*
 * Turns SVG text into a list of coloured triangles and draws them. BuildMesh reads the view box
 * and walks every element, skipping any that Fill rejects. Outlines turns each element into closed
 * point lists, with PathOutlines and Cubic flattening path curves. Triangulate ear-clips each list
 * into triangles, which are scaled into 0..1 of the view box and packed into one allocation: the
 * header, then every position, then every colour. DrawSvgMesh later stretches those 0..1 triangles
 * over a rect and records one quad command per triangle.
 */
using System.Globalization;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RalnoNia.Memory;

namespace RalnoNia;

/// <summary>How an SVG is turned into a mesh: the pixel size it is drawn at sets how finely curves are cut.</summary>
public struct PgSvgOptions
{
    /// <summary>
    /// The explicit constructor lets new PgSvgOptions() run the field initialiser. A
    /// default(PgSvgOptions) still has zero here, and BuildMesh raises that to 1.
    /// </summary>
    public PgSvgOptions() { }

    /// <summary>
    /// BuildMesh divides the view box's larger side by this. A 24-unit box at 24 pixels gives a
    /// tolerance of 24 / 24 / 4 = 0.25 units.
    /// </summary>
    public float TargetPixelSize = 24f;
}

/// <summary>
/// A mesh's data block: coloured triangles in the SVG's view box, scaled to 0..1 on both axes.
/// </summary>
public unsafe struct PgSvgMeshData
{
    public AllocationContext AllocationContext;
    public uint Version;
    public ulong ContentHash;
    /// <summary>
    /// Positions holds 3 * TriangleCount entries and Colors holds TriangleCount entries.
    /// </summary>
    public int TriangleCount;
    /// <summary>Three positions per triangle, then one colour per triangle, in the same block.</summary>
    public Vector2* Positions;
    /// <summary>
    /// Starts right after the last position, inside the same allocation.
    /// </summary>
    public PgColor* Colors;
}

public unsafe partial struct PgSvgMesh
{
    /// <summary>
    /// A null pointer counts as an empty mesh.
    /// </summary>
    public PgSvgMeshData* DataPtr;

    public int TriangleCount => DataPtr == null ? 0 : DataPtr->TriangleCount;
}

/// <summary>
/// Builds meshes from SVG text: the filled shapes (path, rect, circle, ellipse, polygon, polyline),
/// their curves cut into lines, each closed outline cut into triangles by ear clipping. Strokes,
/// gradients and holes are not drawn.
/// </summary>
public static unsafe class PgSvg
{
    /// <summary>
    /// Whitespace-only or empty text still allocates a header with zero triangles. Malformed XML
    /// makes XDocument.Parse throw before anything is allocated.
    /// </summary>
    public static PgSvgMesh BuildMesh(AllocationContext allocator, string svg, PgSvgOptions options)
    {
        var triangles = new List<(Vector2 A, Vector2 B, Vector2 C, PgColor Color)>();
        if (!string.IsNullOrWhiteSpace(svg))
        {
            var root = XDocument.Parse(svg).Root!;
            // viewBox is used only when it holds exactly four numbers. Otherwise width and height
            // are read with any trailing p and x removed, each falling back to 24.
            var box = Numbers(Attribute(root, "viewBox") ?? "").ToArray() is { Length: 4 } b
                ? new PgRect(b[0], b[1], b[2], b[3])
                : new PgRect(0, 0, Number(Attribute(root, "width"), 24), Number(Attribute(root, "height"), 24));
            // A curve is cut into pieces no longer than a quarter pixel at the size it is drawn.
            float tolerance = Math.Max(box.Width, box.Height) / Math.Max(options.TargetPixelSize, 1f) / 4f;
            // Descendants covers nested groups at any depth but not the root itself.
            foreach (var element in root.Descendants())
            {
                // Fill returns null for every element that is not one of the six shapes, so groups
                // and other elements only pass their fill down.
                if (Fill(element) is not { } color)
                    continue;
                foreach (var outline in Outlines(element, tolerance))
                    foreach (var (a, b2, c) in Triangulate(outline))
                        triangles.Add((Normalize(a, box), Normalize(b2, box), Normalize(c, box), color));
            }
        }

        // Each triangle takes three 8-byte positions plus one 16-byte colour, so two triangles
        // need the header size plus 80 bytes.
        long size = sizeof(PgSvgMeshData) + triangles.Count * (3L * sizeof(Vector2) + sizeof(PgColor));
        var data = (PgSvgMeshData*)allocator.Alloc(size);
        *data = new PgSvgMeshData { AllocationContext = allocator, TriangleCount = triangles.Count };
        // data + 1 points to the first byte past the header.
        data->Positions = (Vector2*)(data + 1);
        data->Colors = (PgColor*)(data->Positions + 3 * triangles.Count);
        for (int i = 0; i < triangles.Count; i++)
        {
            data->Positions[3 * i] = triangles[i].A;
            data->Positions[3 * i + 1] = triangles[i].B;
            data->Positions[3 * i + 2] = triangles[i].C;
            data->Colors[i] = triangles[i].Color;
        }

        var mesh = new PgSvgMesh { DataPtr = data };
        mesh.MarkChanged();
        return mesh;
    }

    /// <summary>
    /// A point is mapped to its fraction of the box: with box (0, 0, 24, 24), the point (12, 6)
    /// becomes (0.5, 0.25). The 1e-6 floor keeps a zero-size box from dividing by zero.
    /// </summary>
    private static Vector2 Normalize(Vector2 p, PgRect box) =>
        new((p.X - box.X) / Math.Max(box.Width, 1e-6f), (p.Y - box.Y) / Math.Max(box.Height, 1e-6f));

    /// <summary>
    /// A real attribute wins over a style declaration of the same name. Within style, the first
    /// declaration whose trimmed key matches is used, so "fill: red; fill: blue" gives "red".
    /// </summary>
    private static string? Attribute(XElement element, string name)
    {
        if (element.Attribute(name)?.Value is { } value)
            return value;
        // A style attribute's declarations count as attributes.
        foreach (var declaration in (element.Attribute("style")?.Value ?? "").Split(';'))
            if (declaration.Split(':', 2) is [var key, var declared] && key.Trim() == name)
                return declared.Trim();
        return null;
    }

    /// <summary>
    /// TrimEnd removes any trailing p or x characters, so "24px" reads as 24. Null, "100%" or other
    /// text that fails to parse gives the fallback.
    /// </summary>
    private static float Number(string? text, float fallback) =>
        float.TryParse(text?.TrimEnd('p', 'x'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;

    /// <summary>
    /// Numbers are found without needing separators: "1-2" gives 1 and -2, and "0.5.5" gives 0.5
    /// and .5.
    /// </summary>
    private static IEnumerable<float> Numbers(string text) =>
        Regex.Matches(text, @"[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?")
            .Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture));

    /// <summary>The element's fill, inherited from its parents; null for none, black when none is given.</summary>
    private static PgColor? Fill(XElement element)
    {
        if (element.Name.LocalName is not ("path" or "rect" or "circle" or "ellipse" or "polygon" or "polyline"))
            return null;
        string? fill = null;
        // The fill is taken from the nearest element, starting with this one, whose attribute or
        // style sets fill. Opacity is read from this element only.
        for (var e = element; e != null && fill == null; e = e.Parent)
            fill = Attribute(e, "fill");
        // With no fill on the element or any ancestor, the shape is black.
        fill = fill?.Trim().ToLowerInvariant() ?? "black";
        if (fill is "none" or "transparent")
            return null;
        // fill-opacity is preferred over opacity, and the result multiplies the colour's alpha.
        float opacity = Number(Attribute(element, "fill-opacity") ?? Attribute(element, "opacity"), 1f);
        // Only these four names are known. Any other name, rgb() included, falls through to opaque
        // black.
        PgColor color = fill switch
        {
            "white" => new PgColor(1, 1, 1, 1),
            "red" => new PgColor(1, 0, 0, 1),
            "green" => new PgColor(0, 0.5f, 0, 1),
            "blue" => new PgColor(0, 0, 1, 1),
            _ when fill.StartsWith('#') => Hex(fill[1..]),
            _ => new PgColor(0, 0, 0, 1),
        };
        return new PgColor(color.R, color.G, color.B, color.A * opacity);
    }

    /// <summary>
    /// Three or four digits are doubled ("f0a" becomes "ff00aa"), and six digits get an FF alpha
    /// byte appended, so every accepted form ends up as RRGGBBAA. Text that fails to parse gives 0:
    /// that is opaque black at six digits and transparent black otherwise.
    /// </summary>
    private static PgColor Hex(string hex)
    {
        if (hex.Length is 3 or 4)
            hex = string.Concat(hex.Select(c => $"{c}{c}"));
        uint v = uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
        if (hex.Length == 6)
            v = (v << 8) | 0xFF;
        return new PgColor((v >> 24 & 0xFF) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
    }

    /// <summary>
    /// The local A reads a numeric attribute, with 0 for a missing one. A rect yields its four
    /// corners clockwise from top-left, ignoring rx and ry, and a polyline is filled as if closed.
    /// </summary>
    private static IEnumerable<List<Vector2>> Outlines(XElement e, float tolerance)
    {
        float A(string name) => Number(Attribute(e, name), 0);
        switch (e.Name.LocalName)
        {
            case "rect":
                yield return [new(A("x"), A("y")), new(A("x") + A("width"), A("y")), new(A("x") + A("width"), A("y") + A("height")), new(A("x"), A("y") + A("height"))];
                break;
            case "circle" or "ellipse":
                float rx = e.Name.LocalName == "circle" ? A("r") : A("rx"), ry = e.Name.LocalName == "circle" ? A("r") : A("ry");
                // The point count is the circumference over four times the tolerance, clamped to
                // 8..128. Radius 10 at tolerance 0.25 gives ceil(62.83) = 63 points.
                int steps = Math.Clamp((int)MathF.Ceiling(MathF.PI * 2 * MathF.Max(rx, ry) / Math.Max(tolerance * 4, 1e-3f)), 8, 128);
                yield return [.. Enumerable.Range(0, steps).Select(i => new Vector2(A("cx") + rx * MathF.Cos(i * MathF.Tau / steps), A("cy") + ry * MathF.Sin(i * MathF.Tau / steps)))];
                break;
            case "polygon" or "polyline":
                var n = Numbers(Attribute(e, "points") ?? "").ToArray();
                // An odd last number in points has no partner and is dropped.
                yield return [.. Enumerable.Range(0, n.Length / 2).Select(i => new Vector2(n[2 * i], n[2 * i + 1]))];
                break;
            case "path":
                foreach (var outline in PathOutlines(Attribute(e, "d") ?? "", tolerance))
                    yield return outline;
                break;
        }
    }

    /// <summary>The subpaths of path data (M, L, H, V, C, S, Q, T, A, Z, absolute and relative), flattened.</summary>
    private static List<List<Vector2>> PathOutlines(string d, float tolerance)
    {
        // Returns each subpath's points in order. Z adds no point, because Triangulate closes the
        // outline by wrapping around.
        var outlines = new List<List<Vector2>>();
        List<Vector2>? current = null;
        Vector2 pen = default, start = default, lastControl = default;
        char previous = ' ';
        // Each match is one command letter plus all the text up to the next letter, which Numbers
        // then splits.
        foreach (Match m in Regex.Matches(d, @"([MmLlHhVvCcSsQqTtAaZz])([^MmLlHhVvCcSsQqTtAaZz]*)"))
        {
            char command = m.Groups[1].Value[0];
            var args = Numbers(m.Groups[2].Value).ToArray();
            bool relative = char.IsLower(command);
            // For a relative command, each pair is offset by the pen as it stood before this
            // segment.
            Vector2 P(int i) => new Vector2(args[i], args[i + 1]) + (relative ? pen : Vector2.Zero);
            int arity = char.ToUpperInvariant(command) switch { 'M' or 'L' or 'T' => 2, 'H' or 'V' => 1, 'C' => 6, 'S' or 'Q' => 4, 'A' => 7, _ => 0 };
            // A command repeats while a full group of arguments remains, and leftovers are
            // ignored: "L 1 2 3 4 5" draws two lines and drops the 5. Z, with arity 0, runs once.
            for (int i = 0; arity == 0 ? i == 0 : i + arity <= args.Length; i += Math.Max(arity, 1))
            {
                switch (char.ToUpperInvariant(command))
                {
                    case 'M' when i == 0:
                        // Only the first pair of an M opens a new subpath and sets the point Z
                        // returns to. Later pairs fall to the line case below.
                        current = [pen = start = P(i)];
                        outlines.Add(current);
                        break;
                    case 'M' or 'L':
                        // Commands before the first M still move the pen, but they add no points
                        // while current is null.
                        current?.Add(pen = P(i));
                        break;
                    case 'H':
                        current?.Add(pen = new Vector2(args[i] + (relative ? pen.X : 0), pen.Y));
                        break;
                    case 'V':
                        current?.Add(pen = new Vector2(pen.X, args[i] + (relative ? pen.Y : 0)));
                        break;
                    case 'C' or 'S':
                        // S reflects the last control point through the pen when the previous
                        // command was C or S, and otherwise uses the pen itself. Pen (10, 10) with
                        // last control (8, 6) gives (12, 14).
                        Vector2 c1 = char.ToUpperInvariant(command) == 'C' ? P(i)
                            : "CcSs".Contains(previous) ? 2 * pen - lastControl : pen;
                        // For C (arity 6) this reads offsets 2 and 4. For S (arity 4) it reads
                        // offsets 0 and 2.
                        Vector2 c2 = P(i + arity - 4), end = P(i + arity - 2);
                        Cubic(current, pen, c1, c2, end, tolerance);
                        lastControl = c2;
                        pen = end;
                        break;
                    case 'Q' or 'T':
                        Vector2 q = char.ToUpperInvariant(command) == 'Q' ? P(i)
                            : "QqTt".Contains(previous) ? 2 * pen - lastControl : pen;
                        Vector2 to = P(i + arity - 2);
                        // The quadratic is drawn as the equivalent cubic, whose controls lie two
                        // thirds of the way from each end toward q.
                        Cubic(current, pen, pen + 2f / 3f * (q - pen), to + 2f / 3f * (q - to), to, tolerance);
                        lastControl = q;
                        pen = to;
                        break;
                    case 'A':
                        // An arc is drawn as a straight line to its end: the placeholder art has none.
                        current?.Add(pen = new Vector2(args[i + 5], args[i + 6]) + (relative ? pen : Vector2.Zero));
                        break;
                    case 'Z':
                        // After Z, commands without a new M keep adding to the same list.
                        pen = start;
                        break;
                }
                previous = command;
            }
        }

        return outlines;
    }

    /// <summary>
    /// A null list means no subpath has begun, so nothing is drawn.
    /// </summary>
    private static void Cubic(List<Vector2>? into, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float tolerance)
    {
        if (into == null)
            return;
        float length = Vector2.Distance(p0, p1) + Vector2.Distance(p1, p2) + Vector2.Distance(p2, p3);
        // The control polygon is never shorter than the curve. At tolerance 0.25, a polygon 10
        // units long gives 10 steps, clamped to 1..64.
        int steps = Math.Clamp((int)MathF.Ceiling(length / Math.Max(tolerance * 4, 1e-3f)), 1, 64);
        // t starts at 1 / steps because p0 is already the list's last point.
        for (int s = 1; s <= steps; s++)
        {
            float t = s / (float)steps, u = 1 - t;
            into.Add(u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3);
        }
    }

    /// <summary>Ear clipping of one simple outline, whichever way it winds.</summary>
    private static IEnumerable<(Vector2, Vector2, Vector2)> Triangulate(List<Vector2> outline)
    {
        // The points are copied because clipping removes them one by one.
        var points = new List<Vector2>(outline);
        // A closing point that repeats the first is dropped so the wrap-around edge is not zero
        // length.
        if (points.Count > 1 && Vector2.DistanceSquared(points[0], points[^1]) < 1e-10f)
            points.RemoveAt(points.Count - 1);
        float area = 0;
        for (int i = 0; i < points.Count; i++)
            area += Cross(points[i], points[(i + 1) % points.Count]);
        // The sign of the shoelace sum gives the outline's direction. Zero, as for fewer than
        // three points or a collinear outline, yields no triangles.
        float winding = MathF.Sign(area);
        var result = new List<(Vector2, Vector2, Vector2)>();
        while (points.Count >= 3 && winding != 0)
        {
            bool clipped = false;
            for (int i = 0; i < points.Count && !clipped; i++)
            {
                Vector2 a = points[(i + points.Count - 1) % points.Count], b = points[i], c = points[(i + 1) % points.Count];
                // Vertices that turn against the winding, or not at all, cannot be ears.
                if (Cross(b - a, c - b) * winding <= 0)
                    continue;
                bool empty = true;
                foreach (var p in points)
                    if (p != a && p != b && p != c && Inside(p, a, b, c, winding))
                    {
                        empty = false;
                        break;
                    }
                if (!empty)
                    continue;
                result.Add((a, b, c));
                // Removing b leaves a and c adjacent. The scan then starts again from the first
                // point.
                points.RemoveAt(i);
                clipped = true;
            }
            // An outline that crosses itself leaves no ear: what is left is not drawn.
            if (!clipped)
                break;
        }

        return result;
    }

    /// <summary>
    /// This is the z part of the 3D cross product: positive when b turns counter-clockwise from a
    /// in y-up terms.
    /// </summary>
    private static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

    /// <summary>
    /// The test is strict, so a point lying on an edge does not block the ear.
    /// </summary>
    private static bool Inside(Vector2 p, Vector2 a, Vector2 b, Vector2 c, float winding) =>
        Cross(b - a, p - a) * winding > 0 && Cross(c - b, p - b) * winding > 0 && Cross(a - c, p - c) * winding > 0;
}

public static unsafe class PgSvgDrawing
{
    /// <summary>Draws a mesh's triangles stretched over the rect.</summary>
    public static void DrawSvgMesh(this Gui gui, ref PgRect rect, ref PgSvgMesh mesh)
    {
        for (int i = 0; i < mesh.TriangleCount; i++)
        {
            // The 0..1 position is scaled per axis by the rect's size and then offset by its
            // position.
            Vector2 a = rect.Position + mesh.DataPtr->Positions[3 * i] * rect.Size;
            Vector2 b = rect.Position + mesh.DataPtr->Positions[3 * i + 1] * rect.Size;
            Vector2 c = rect.Position + mesh.DataPtr->Positions[3 * i + 2] * rect.Size;
            // Converting to bytes clamps each channel to 0..1 and rounds it.
            var color = (PgColor4B)mesh.DataPtr->Colors[i];
            var quad = new PgVertexQuad();
            quad.TL = new PgVertex { Pos = a, Col = color };
            quad.TR = new PgVertex { Pos = b, Col = color };
            quad.BR = new PgVertex { Pos = c, Col = color };
            // BR and BL both take c, so the quad's four corners hold only the triangle's three
            // points.
            quad.BL = new PgVertex { Pos = c, Col = color };
            // PgUiMesh.Add stamps each triangle with the mesh's current transform, clip and blend
            // colour.
            gui.CurrentUiMesh.Add(new DrawCommand { Kind = DrawCommandKind.Quad, Quad = quad }, gui.State.ZIndex);
        }
    }
}
