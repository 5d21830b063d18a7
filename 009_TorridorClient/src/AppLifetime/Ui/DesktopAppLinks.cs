using RalnoNia;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.AppLifetime.Ui;

// Asks whether links open in the desktop app, and shows the page left behind once a link was
// handed off to it.
internal static class DesktopAppLinks
{
    public static void DrawQuestion(Gui gui, AppScope appScope)
    {
        using var banner = Banner.Enter(gui, "open-links-question", MessageSeverity.Info, UiText.OpenLinksInDesktopAppQuestion);
        // Each button records the choice on the app scope; which one is filled marks the desktop
        // app as the suggested answer.
        if (gui.Button(UiText.StayInBrowser))
            appScope.ChooseWhereLinksOpen(false);
        if (gui.Button(UiText.OpenInDesktopApp, primary: true))
            appScope.ChooseWhereLinksOpen(true);
    }

    public static void DrawHandedOff(Gui gui, AppScope appScope)
    {
        // Empty body: only the title bar is wanted, with nothing added to it.
        using (TitleBar.Enter(gui, appScope)) { }
        using var page = MessagePage.Enter(gui, "handed-off", UiText.OpenedInDesktopApp, UiText.OpenedInDesktopAppHint);
        if (gui.Button(UiText.ContinueInBrowser, primary: true))
            appScope.LinkHandedOff = false;
    }
}
