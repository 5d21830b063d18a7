using RalnoNia;
using Torridor.DirectoryModel;
using Torridor.Ui;

namespace Torridor.Client.AppLifetime.Ui;

/// <summary>
/// Colour-and-letter markers for projects: <see cref="ProjectSaveAction.Palette"/> hues, and the
/// marker itself — the bundle's shorthand on its colour at a point size.
/// </summary>
internal static class ProjectIcon
{
    /// <summary>
    /// The palette hue of <paramref name="stored"/> (a <see cref="ProjectSaveAction"/> colour); for a
    /// value not on the palette, <see cref="TagHue.White"/>.
    /// </summary>
    public static TagHue HueOf(uint stored)
    {
        // Palette position is the hue: index c casts straight to TagHue, so Palette order must
        // match the TagHue declaration order. A duplicate stored value resolves to its first
        // index.
        for (var c = 0; c < ProjectSaveAction.Palette.Length; c++) {
            if (ProjectSaveAction.Palette[c] == stored) {
                return (TagHue) c;
            }
        }
        // Unknown stored values, including zero when it is not on the palette, fall back to White
        // rather than failing.
        return TagHue.White;
    }

    /// <summary>
    /// A size×size square of <paramref name="hue"/> carrying <paramref name="shorthand"/> in the hue's
    /// text colour at <paramref name="size"/> * 0.45.
    /// </summary>
    public static void Draw(Gui gui, string shorthand, TagHue hue, float size)
    {
        var (background, text) = Colors.Tag(hue);
        using var _ = gui.Node((Size) size, (Size) size).ContentAlign(0.5f).Enter();
        // Corner radius scales with the tile, so a 32-unit marker gets 8-unit corners.
        gui.DrawSdBackgroundRect(size / 4f).SolidColor(background);
        gui.SetTextColor(ref text);
        gui.SetTextFont(Fonts.FontSemiBold);
        // At size 32 the letters are 14.4 units tall.
        gui.SetTextSize(size * 0.45f);
        gui.DrawText(shorthand);
    }
}
