/*
 * Tests a headless GUI's text handling: how text nodes are sized, wrapped and cut, and how a
 * focused editor applies typed text and keys. Each test drives frames through RunFrame with a
 * callback that builds the node tree again. Every test gets a GUI with a 400 by 300 rect and a
 * default font loaded from a file, and the GUI is disposed when the test ends.
 */
using RalnoNia;

namespace Torridor.Tests;

/// <summary>Text in a headless GUI's frames: its layout and its editing.</summary>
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

    /// <summary>A text node is sized to its text, and wraps or is cut with an ellipsis to its parent's width.</summary>
    [Fact]
    public unsafe void ATextNodeIsSizedToItsTextAndWrapsOrIsCutToItsParent()
    {
        // The height asserts below compare node heights to one or two of this line height.
        float lineHeight = gui.Config.DefaultFont.GetVerticalMetrics(14).LineHeight;
        LayoutNode wide = default, narrow = default, cut = default;
        int glyphs = 0, cutGlyphs = 0;
        // Each frame overwrites the captured values, so the asserts read what the second frame
        // produced.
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
                    // Limits the next text in this node to one line and ends it with an ellipsis
                    // when it doesn't fit.
                    gui.SetLineTruncation(new LineTruncation(1, LineTruncationMode.Ellipsis));
                    var text = gui.DrawText("Hello world");
                    cut = text.LayoutNode;
                    cutGlyphs = text.TextLayout->AllLayoutedGlyphs.Count;
                }
                // Reset at the start of each frame so that only the last frame's glyph commands
                // are counted.
                glyphs = 0;
                foreach (var command in gui.CurrentUiMesh.Commands.AsSpan())
                    if (command.Kind == DrawCommandKind.Glyph) glyphs++;
            });
        }

        // Wider than the 60-wide nodes but inside its own 300, so the text fits on one line there
        // and wraps onto two lines at 60.
        Assert.InRange(wide.Rect.Width, 61, 299);
        Assert.Equal(lineHeight, wide.Rect.Height, 3);
        Assert.InRange(narrow.Rect.Width, 1, 60);
        Assert.Equal(2 * lineHeight, narrow.Rect.Height, 3);
        Assert.Equal(lineHeight, cut.Rect.Height, 3);
        // "Hello…": the words that fit, then the ellipsis.
        Assert.InRange(cutGlyphs, 2, 8);
        // The two uncut texts must draw 22 glyph commands between them, so every other glyph
        // command is one of the cut text's laid-out glyphs.
        Assert.Equal(22 + cutGlyphs, glyphs);
    }

    /// <summary>A focused editor takes typed text, moves the caret, deletes, and replaces a selection.</summary>
    [Fact]
    public void AFocusedEditorTypesMovesTheCaretAndDeletes()
    {
        string text = "";
        // Events are applied to the devices before the frame runs, so the editor in that frame
        // handles them.
        void Frame(params InputEvent[] events)
        {
            foreach (var e in events)
                gui.InputSystem.Devices.Apply(e);
            gui.RunFrame(0.016, () =>
            {
                using var box = gui.Node().Width(300).Height(30).Enter();
                var actable = gui.CurrentNode.GetInteractable().MakeFocusable();
                actable.RequestFocus();
                var buffer = gui.Storage.GetString(64, TextEncoding.Utf16, out _);
                var layout = gui.PrepareTextLayouted(buffer);
                var editor = gui.GetTextEditor(actable, ref layout);
                bool changed = false;
                editor.ApplyTextEditToStorageString(editor.HandleTextEditing(), buffer, ref changed);
                if (changed)
                    gui.RequestPass("edited");
                gui.DrawText(ref layout.TextData);
                text = buffer.ToString();
            });
        }
        // The key goes down in one frame and comes up in the next, as it would from a real key
        // press.
        void Press(Key key)
        {
            Frame(InputEvent.CreateKeyDown(key));
            Frame(InputEvent.CreateKeyUp(key));
        }

        Frame();
        Frame(InputEvent.CreateText('a'), InputEvent.CreateText('b'), InputEvent.CreateText('c'));
        Assert.Equal("abc", text);
        // The caret ends after "abc". Left moves it before "c", Backspace then removes "b", and
        // Delete removes the "c" that follows the caret.
        Press(Key.Left);
        Press(Key.Backspace);
        Assert.Equal("ac", text);
        Press(Key.Delete);
        Assert.Equal("a", text);
        // Moving the caret to the start makes the typed "x" go in before "a".
        Press(Key.Home);
        Frame(InputEvent.CreateText('x'));
        Assert.Equal("xa", text);
        // Shift+End selects to the end, and typing replaces the selection.
        Frame(InputEvent.CreateKeyDown(Key.LeftShift), InputEvent.CreateKeyDown(Key.End));
        Frame(InputEvent.CreateKeyUp(Key.End), InputEvent.CreateKeyUp(Key.LeftShift), InputEvent.CreateText('y'));
        Assert.Equal("xy", text);
    }
}
