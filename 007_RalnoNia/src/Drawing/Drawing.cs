using System.Numerics;

namespace RalnoNia;

/// <summary>
/// The drawing calls as plain statics, for callers that write Drawing.DrawRect(gui, ...).
/// </summary>
public static class Drawing
{
    public static void DrawRect(Gui gui, float x, float y, float width, float height, in PgColor color) => gui.DrawRect(x, y, width, height, color);

    public static void DrawRect(Gui gui, Vector2 center, float width, float height, in PgColor color) => gui.DrawRect(center, width, height, color);

    public static void DrawRect(Gui gui, in PgRect rect, in PgColor color) => gui.DrawRect(rect, color);

    public static void DrawBackgroundRect(Gui gui, in PgColor color) => gui.DrawBackgroundRect(color);

    /// <summary>count dashes along x from start, spacing apart: each length long and thickness high.</summary>
    public static void DrawLinesX(Gui gui, Vector2 start, float spacing, float thickness, int count, in PgColor color, float length)
    {
        for (int i = 0; i < count; i++)
            gui.DrawRect(new PgRect(start.X + i * spacing, start.Y, length, thickness), color);
    }

    /// <summary>count dashes along y from start, spacing apart: each length long and thickness wide.</summary>
    public static void DrawLinesY(Gui gui, Vector2 start, float spacing, float thickness, int count, in PgColor color, float length)
    {
        for (int i = 0; i < count; i++)
            gui.DrawRect(new PgRect(start.X, start.Y + i * spacing, thickness, length), color);
    }

    public static void RequestPass(Gui gui, string reason = "", bool markLayoutDirty = false) => gui.RequestPass(reason, markLayoutDirty);

    public static void RequestFrameIn(Gui gui, float seconds) => gui.RequestFrameIn(seconds);

    /// <summary>Records count quads for the caller to fill in (Set) through the result.</summary>
    public static QuadCommands AddTriangulatedQuads(PgUiMesh mesh, int count, int zIndex = 0)
    {
        int first = (int)mesh.Commands.Count;
        for (int i = 0; i < count; i++)
            mesh.Add(new DrawCommand { Kind = DrawCommandKind.Quad }, zIndex);
        return new QuadCommands { Mesh = mesh, First = first, Count = count };
    }

    /// <summary>Quads are drawn untextured, in their vertex colours: nothing to set.</summary>
    public static void SetWhiteTexture(PgUiMesh mesh) { }
}

/// <summary>The quads of commands recorded by AddTriangulatedQuads.</summary>
public struct QuadCommands
{
    public PgUiMesh Mesh;
    public int First;
    public int Count;

    public ref PgVertexQuad this[int index] => ref Mesh.Commands[First + index].Quad;
}

/// <summary>gui.Drawing: the frame requests, as the Drawing statics have them.</summary>
public readonly struct GuiDrawingRequests
{
    readonly Gui gui;

    public GuiDrawingRequests(Gui gui) => this.gui = gui;

    public void RequestFrameIn(float seconds) => gui.RequestFrameIn(seconds);
    public void RequestPass(string reason = "") => gui.RequestPass(reason);
}

public partial struct Gui
{
    public GuiDrawingRequests Drawing => new(this);
}

public static class GuiCurveExtensions
{
    /// <summary>
    /// A cubic Bezier curve from start to end, between the curve parameters from and to, as
    /// segments lines of the width.
    /// </summary>
    public static void DrawBezierSegment(this Gui gui, ref Vector2 start, ref Vector2 end, ref Vector2 startControl, ref Vector2 endControl,
        PgColor color, float width, float from, float to, int segments)
    {
        Vector2 previous = Point(start, startControl, endControl, end, from);
        for (int i = 1; i <= segments; i++)
        {
            Vector2 next = Point(start, startControl, endControl, end, from + (to - from) * i / segments);
            gui.DrawLine(previous, next, color, width);
            previous = next;
        }
    }

    static Vector2 Point(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
    {
        float u = 1 - t;
        return u * u * u * a + 3 * u * u * t * b + 3 * u * t * t * c + t * t * t * d;
    }

    /// <summary>
    /// Eases towards target over about the seconds given, kept at this call site; the first
    /// sighting is shown at target.
    /// </summary>
    public static float Animate(this Gui gui, float target, float seconds)
    {
        ref var value = ref gui.Storage.GetStruct(new Vector2(target, 0));
        float t = seconds <= 0 ? 1f : 1f - MathF.Exp(-gui.Time.DeltaTime * 4f / seconds);
        value.X += (target - value.X) * t;
        if (MathF.Abs(target - value.X) < 0.001f) value.X = target;
        else gui.RequestFrameIn(0f);
        return value.X;
    }
}
