using System.Numerics;
using RalnoNia.Internal;

namespace RalnoNia;

public unsafe ref partial struct EffectBuilder
{
    internal PgUiMeshData* Mesh;
    /// <summary>The command the effects go to; -1 for effects built on their own (BuildEffect).</summary>
    internal int CommandIndex;
    internal int First;
    internal int Last;

    internal EffectBuilder(PgUiMeshData* mesh, int commandIndex)
    {
        Mesh = mesh;
        CommandIndex = commandIndex;
        First = Last = -1;
    }

    EffectBuilder Add(DrawEffect effect)
    {
        AssertCanAddToBuffer();
        effect.Next = -1;
        int index = (int)Mesh->Effects.Count;
        Mesh->Effects.Add(effect);
        ref int first = ref CommandIndex >= 0 ? ref Mesh->Commands[CommandIndex].FirstEffect : ref First;
        ref int last = ref CommandIndex >= 0 ? ref Mesh->Commands[CommandIndex].LastEffect : ref Last;
        if (last >= 0) Mesh->Effects[last].Next = index; else first = index;
        last = index;
        return this;
    }

    /// <summary>Fills the shape.</summary>
    public EffectBuilder SolidColor(PgColor color) => Add(new DrawEffect { Kind = DrawEffectKind.SolidColor, Color = color });

    /// <summary>Outlines the shape; offset moves the line outwards from the edge.</summary>
    public EffectBuilder Stroke(PgColor color, float width = 1f, float offset = 0f) =>
        Add(new DrawEffect { Kind = DrawEffectKind.Stroke, Color = color, Width = width, Offset = offset });

    public EffectBuilder OuterShadow(PgColor color, Vector2 offset, float blur, float spread) =>
        Add(new DrawEffect { Kind = DrawEffectKind.OuterShadow, Color = color, From = offset, Blur = blur, Spread = spread });

    /// <summary>Fills with a gradient from colour a at from to colour b at to (local to the shape).</summary>
    public EffectBuilder LinearGradient(Vector2 from, Vector2 to, PgColor a, PgColor b) =>
        Add(new DrawEffect { Kind = DrawEffectKind.LinearGradient, From = from, To = to, Color = a, Color2 = b });

    /// <summary>Fills the shape with the texture, laid on it as args say.</summary>
    public EffectBuilder Texture(PgTexture texture, SdTextureArgs args) =>
        Add(new DrawEffect { Kind = DrawEffectKind.Texture, Texture = texture.Handle.Value, From = args.Offset, To = args.Size });

    /// <summary>Effects go to the draw list as they are added: a using scope has nothing to end.</summary>
    public void Dispose() { }

    /// <summary>Adds the effects of a builder made with BuildEffect.</summary>
    public EffectBuilder AddEffect(EffectBuilder effects)
    {
        for (int i = effects.First; i >= 0; i = Mesh->Effects[i].Next)
            Add(Mesh->Effects[i]);
        return this;
    }
}

/// <summary>
/// Records shapes and quads into the current pass's draw list, under the current state.
/// </summary>
public static unsafe class GuiDrawingExtensions
{
    public static EffectBuilder DrawSdShape(this Gui gui, Vector2 position, SdShape shape)
    {
        int index = gui.CurrentUiMesh.Add(new DrawCommand { Kind = DrawCommandKind.Shape, Shape = shape.Data, Position = position }, gui.State.ZIndex);
        return new EffectBuilder(gui.CurrentUiMesh.UiMeshDataPtr, index);
    }

    public static EffectBuilder DrawSdRect(this Gui gui, PgRect rect, float CornerRadius) =>
        gui.DrawSdShape(rect.Center, SdShape.RectangleRounded(rect.Size, CornerRadius));

    public static EffectBuilder DrawSdRect(this Gui gui, PgRect rect, float topLeft, float topRight, float bottomRight, float bottomLeft) =>
        gui.DrawSdShape(rect.Center, SdShape.RectangleRounded(rect.Size, topLeft, topRight, bottomRight, bottomLeft));

    public static EffectBuilder DrawSdRect(this Gui gui, Vector2 center, float width, float height) =>
        gui.DrawSdShape(center, SdShape.Rectangle(new Vector2(width, height)));

    /// <summary>
    /// A rect over the current node. A corner radius given on its own replaces radius there.
    /// </summary>
    public static EffectBuilder DrawSdBackgroundRect(this Gui gui, float radius = 0f, float? topLeftRadius = null, float? topRightRadius = null,
        float? bottomRightRadius = null, float? bottomLeftRadius = null) =>
        gui.DrawSdRect(gui.CurrentNode.Rect, topLeftRadius ?? radius, topRightRadius ?? radius, bottomRightRadius ?? radius, bottomLeftRadius ?? radius);

    public static EffectBuilder DrawSdCircle(this Gui gui, Vector2 center, float radius) => gui.DrawSdShape(center, SdShape.Circle(radius));

    /// <summary>Effects to add to shapes later with AddEffect.</summary>
    public static EffectBuilder BuildEffect(this Gui gui) => new(gui.CurrentUiMesh.UiMeshDataPtr, -1);

    public static void DrawRect(this Gui gui, PgRect rect, PgColor color)
    {
        gui.CurrentUiMesh.Add(new DrawCommand { Kind = DrawCommandKind.Quad, Quad = new PgVertexQuad(rect, color) }, gui.State.ZIndex);
    }

    public static void DrawRect(this Gui gui, float x, float y, float width, float height, PgColor color) =>
        gui.DrawRect(new PgRect(x, y, width, height), color);

    /// <summary>A rect of the size centred on center.</summary>
    public static void DrawRect(this Gui gui, Vector2 center, float width, float height, PgColor color) =>
        gui.DrawRect(PgRect.FromCenterPoint(center, new Vector2(width, height)), color);

    public static void DrawBackgroundRect(this Gui gui, in PgColor color) => gui.DrawRect(gui.CurrentNode.Rect, color);

    public static void DrawLine(this Gui gui, in Vector2 from, in Vector2 to, PgColor color, float width = 1f)
    {
        var quad = new PgVertexQuad();
        quad.MakeLine(from, to, color, width);
        gui.CurrentUiMesh.Add(new DrawCommand { Kind = DrawCommandKind.Quad, Quad = quad }, gui.State.ZIndex);
    }

    /// <summary>
    /// count vertical lines of the height, one pixel wide, spacing apart from start rightwards.
    /// </summary>
    public static void DrawLinesX(this Gui gui, Vector2 start, float spacing, float height, int count, PgColor color)
    {
        for (int i = 0; i < count; i++)
            gui.DrawRect(new PgRect(start.X + i * spacing, start.Y, 1f, height), color);
    }
}
