/*
 * Panels must draw, title and locate themselves; icon, in-place display and parameters have
 * defaults.
 */
using RalnoNia;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui.Controls;

namespace Torridor.Ui;

public interface IPanel
{
    void DrawGui(Gui gui, bool focused);
    string GetTitle();
    string GetUri();
    string GetIcon() => Icons.Default;

    /// <summary>
    /// Overriding GetIcon alone changes the drawn glyph.
    /// </summary>
    void DrawIcon(Gui gui, float size) => GuiControls.DrawGlyphIcon(gui, GetIcon(), size);

    bool ShowInPlace(string uri) => false;
    void ApplyParameters(UriParameters parameters) { }
}
