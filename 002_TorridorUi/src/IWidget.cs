using RalnoNia;

namespace Torridor.Ui;

/// <summary>
/// A widget: a piece of drawn UI that can be placed in a layout, with optional configuration drawn by
/// <see cref="DrawOptions"/>.
/// </summary>
public interface IWidget
{
    /// <summary>Draws the widget in its context.</summary>
    WidgetResult Draw(Gui gui, WidgetDrawContext context);

    /// <summary>Draws any configuration.</summary>
    WidgetResult DrawOptions(Gui gui) {
        // By default there are no options, so nothing is saved.
        return WidgetResult.None;
    }

    /// <summary>Draws any decoration on this widget's tab.</summary>
    void DrawTabDecoration(Gui gui) { }
}
