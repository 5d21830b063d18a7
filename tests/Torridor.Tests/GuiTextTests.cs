using RalnoNia;

namespace Torridor.Tests;

public sealed class GuiTextTests : IDisposable
{
    private const string FontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
    private readonly Gui gui = Gui.Create();

    public GuiTextTests()
    {
        gui.Rect = new PgRect(0, 0, 400, 300);
        gui.Config.DefaultFont = PgFont.FromFile(FontPath);
    }

    public void Dispose() => gui.Dispose();

    [Fact]
    public unsafe void ATextNodeIsSizedToItsTextAndWrapsOrIsCutToItsParent()
    {
        float lineHeight = gui.Config.DefaultFont.GetVerticalMetrics(14).LineHeight;
        LayoutNode wide = default, narrow = default, cut = default;
        int glyphs = 0, cutGlyphs = 0;
        for (int frame = 0; frame < 2; frame++)
        {
            gui.RunFrame(0.016, () =>
            {
                using (gui.Node().Width(300).Enter())
                    wide = gui.DrawText("Hello world").LayoutNode;
                using (gui.Node().Width(60).Enter())
                    narrow = gui.DrawText("Hello world").LayoutNode;
                using (gui.Node().Width(60).Enter())
                {
                    gui.SetLineTruncation(new LineTruncation(1, LineTruncationMode.Ellipsis));
                    var text = gui.DrawText("Hello world");
                    cut = text.LayoutNode;
                    cutGlyphs = text.TextLayout->AllLayoutedGlyphs.Count;
                }
                glyphs = 0;
                foreach (var command in gui.CurrentUiMesh.Commands.AsSpan())
                    if (command.Kind == DrawCommandKind.Glyph) glyphs++;
            });
        }

        Assert.InRange(wide.Rect.Width, 61, 299);
        Assert.Equal(lineHeight, wide.Rect.Height, 3);
        Assert.InRange(narrow.Rect.Width, 1, 60);
        Assert.Equal(2 * lineHeight, narrow.Rect.Height, 3);
        Assert.Equal(lineHeight, cut.Rect.Height, 3);
        // "Hello…": the words that fit, then the ellipsis.
        Assert.InRange(cutGlyphs, 2, 8);
        Assert.Equal(22 + cutGlyphs, glyphs);
    }
}
