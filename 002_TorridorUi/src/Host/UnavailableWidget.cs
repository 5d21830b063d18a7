/*
 * Placeholder widget that only shows a not-available message naming its key.
 */
using RalnoNia;
using Torridor.Data;

namespace Torridor.Ui.Host;

internal sealed class UnavailableWidget(string fullKey) : IWidget
{
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        gui.DrawText(UiText.WidgetNotAvailable(fullKey));
        return WidgetResult.None;
    }
}
