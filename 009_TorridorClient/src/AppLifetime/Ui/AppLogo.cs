using System.Numerics;
using RalnoNia;

namespace Torridor.Client.AppLifetime.Ui;

/// <summary>
/// The app's logo: a rounded-square tile with a diagonal blue gradient, holding three rounded panels — a tall white
/// one on the left, a white one and a light blue one stacked on the right — each with a soft drop shadow.
/// </summary>
/// <remarks>
/// Geometry is in a 44-unit logo space, offset by 2 units; rects are <c>(x, y, width, height)</c> in that space,
/// scaled to the requested size.
/// </remarks>
internal static class AppLogo
{
    private const float Space = 44f;
    private const float Inset = 2f;

    /// <summary>Draws at <paramref name="size"/> logical pixels square, centered on the allocated node.</summary>
    public static void Draw(Gui gui, float size)
    {
        using EnteredLayoutNodeScope node = gui.Node().Width(size).Height(size).Enter();

        Vector2 origin = gui.CurrentNode.Rect.Position;
        // Logo units to pixels: at size 88 the scale is 2, so the tile rect (3, 3, 42, 42) maps to
        // (2, 2, 84, 84) relative to the node origin.
        float scale = size / Space;
        // Subtracts the 2-unit inset before scaling, so a rect at logo (2, 2) lands on the node
        // origin.
        PgRect Rect(float x, float y, float width, float height) => new(
            origin + (new Vector2(x - Inset, y - Inset) * scale), new Vector2(width, height) * scale);

        PgRect tile = Rect(3f, 3f, 42f, 42f);
        // The gradient runs over the tile's pixel height, so it scales with size.
        gui.DrawSdRect(tile, 13f * scale)
            .LinearGradient(new Vector2(0f, -tile.Height / 2), new Vector2(0f, tile.Height / 2), (PgColor)0x4F8CFFFFu, (PgColor)0x2E55A3FFu);

        // One shadow colour, offset and blur shared by all three panels, with offset and blur
        // scaled so the look is the same at every size.
        PgColor shadowColor = new(0.043137256f, 0.11372549f, 0.2901961f, 0.45f);
        Vector2 shadowOffset = new(0f, 1.6f * scale);
        gui.DrawSdRect(Rect(9f, 12f, 11f, 27f), 3.5f * scale).SolidColor((PgColor)0xFFFFFFFFu)
            .OuterShadow(shadowColor, shadowOffset, 2.8f * scale, 0f);
        gui.DrawSdRect(Rect(23f, 8.5f, 16f, 13f), 3.5f * scale).SolidColor((PgColor)0xFFFFFFFFu)
            .OuterShadow(shadowColor, shadowOffset, 2.8f * scale, 0f);
        gui.DrawSdRect(Rect(23f, 25f, 16f, 13f), 3.5f * scale).SolidColor((PgColor)0xD4E2FFFFu)
            .OuterShadow(shadowColor, shadowOffset, 2.8f * scale, 0f);
    }
}
