/*
 * Draws a full-width banner row styled by its severity: a background, a one-pixel line along the
 * bottom edge, an icon and word-wrapped text, all inside a data scope named after the banner. It
 * returns an entered trailing row, so the caller can add its own content beside the text and must
 * dispose that scope.
 */
using System.Numerics;
using RalnoNia;

namespace Torridor.Ui.Controls;

public static class Banner
{
    public static EnteredLayoutNodeScope Enter(Gui gui, string name, MessageSeverity severity, string text)
    {
        var style = SeverityStyle.Of(severity);
        LayoutNode body;
        using (gui.EnterDataScope(name))
        {
            using var node = gui.Node()
                .Name(name)
                .Width(Size.Expand())
                .PaddingX(14)
                .PaddingY(8)
                .Gap(10)
                .FlowX()
                .ContentAlignY(0.5f)
                .Enter();

            gui.DrawBackgroundRect(style.Background);
            // Underline border
            gui.DrawRect(new PgRect(gui.CurrentNode.Rect.BottomLeft - new Vector2(0, 1),
                    new Vector2(gui.CurrentNode.Rect.Width, 1)),
                style.Border);

            gui.DrawIcon(style.Icon, 16f, style.Text);
            using (gui.Node().Width(Size.Expand()).Enter())
            {
                gui.SetTextSize(13f);
                gui.SetTextFont(Fonts.FontMedium);
                gui.SetWordWrap(WordWrap.Word);
                gui.DrawText(text);
            }

            // Created while the banner node is still entered, so it comes after the text. It is
            // entered only after both scopes have closed.
            body = gui.Node().FlowX().Gap(8).ContentAlignY(0.5f);
        }

        return body.Enter();
    }
}
