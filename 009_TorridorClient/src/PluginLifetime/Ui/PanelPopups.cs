/*
 * Keeps a stack of panels shown as modal popups and draws them each frame, with the last one added
 * on top. Open and Close hand their list changes to RunAfterFrame, while Draw gives each popup its
 * own popup state and opens it on its first frame. Draw drops a popup, disposing its panel if the
 * panel implements IDisposable, once it is closed by the header button or reports itself closed.
 * Popups below the top are shifted up, shrunk and darkened according to their depth.
 */
using RalnoNia;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Ui;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Ui;

/// <summary>
/// Display settings for one panel popup; Opened records whether Draw has already opened its popup
/// state.
/// </summary>
internal class PanelPopup(IPanel panel)
{
    public IPanel Panel = panel;
    public Size Width = Size.Pixels(800);
    public Size Height = Size.Pixels(800);
    public bool DrawHeader = true;
    public bool GrayBackground = true;
    public bool Opened = false;
}

internal sealed class PanelPopups : IDisposable
{
    private ManagedGui managedGui;
    private readonly List<PanelPopup> _popups;

    public PanelPopups(ManagedGui managedGui)
    {
        this.managedGui = managedGui;
        _popups = [];
    }

    public bool HasOpen => _popups.Count > 0;
    
    public void Open(IPanel panel)
    {
        Open(new PanelPopup(panel));
    }

    public void Open(PanelPopup popup)
    {
        // The popup is added by the RunAfterFrame callback, not by this call itself.
        managedGui.RunAfterFrame(() => { _popups.Add(popup); });
    }

    public void Close(IPanel panel)
    {
        managedGui.RunAfterFrame(() =>
        {
            // Every popup showing this panel is removed, and its panel is disposed when it
            // implements IDisposable; the ToArray copy lets the loop remove items from _popups.
            foreach (var popup in _popups.Where(x => x.Panel == panel).ToArray())
            {
                (popup.Panel as IDisposable)?.Dispose();
                _popups.Remove(popup);
            }
        });
    }

    public void Draw(Gui gui)
    {
        using BeginEventScope _ = Systrace.BeginEvent("DrawPanelPopups");
        // Holds only one popup, so at most one is removed per frame, and only after the loop.
        PanelPopup? toBeRemoved = null;
        var shouldDisposePanel = false;
        for (var i = 0; i < _popups.Count; i++)
        {
            var popup = _popups[i];

            // Depth from the top, 0 for the last popup; with three popups the bottom one has invI
            // 2, giving an offset of -100, scale 0.9 and brightness 0.8.
            var invI = _popups.Count - (i + 1);
            using var _2 = gui.EnterDataScope(popup.GetHashCode());
            using var _3 = gui.EnterStateScope();
            var popupState = gui.GetPopup();
            // The first frame opens the popup state; after that, a state that reports not open
            // means the popup was closed elsewhere, so it is queued for removal.
            if (!popup.Opened)
            {
                popupState.Open();
                popup.Opened = true;
            }
            else if (!popupState.IsOpen())
            {
                toBeRemoved = popup;
                shouldDisposePanel = true;
            }

            // Each index gets its own z band, so later popups draw above earlier ones.
            gui.SetZIndex(ZIndexes.PopUp + i * ZIndexes.PopUpBand);
            gui.BlockInputBehindPopup();
            using var enteredPopup = popupState.Enter(
                gui.OnAppScreen(0.5f, 0.5f, 0.5f, 0.5f).Offset(0, gui.Animate(-invI * 50, 0.25f)), popup.Width,
                popup.Height, invI == 0 ? PopupBehavior.Default : PopupBehavior.KeepOpenIfLayoutChanged);

            enteredPopup.Node.Name("panel-popup").MaxHeight(gui.Rect.Height * 0.9f);
            gui.AnimatePopup(enteredPopup.Node);

            gui.SetScale(gui.Animate(1f - 0.05f * invI, 0.25f), gui.CurrentNode.Rect.Center);
            float v = gui.Animate(1f - invI * .1f, 0.25f);
            gui.SetBlendColor(new PgColor(v, v, v, 1f));
            var shape = gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode, popup.GrayBackground);
            if (popup.DrawHeader)
                using (gui.Node().Height(52).PaddingLeft(20).PaddingRight(10).Width(Size.Expand()).Gap(10)
                           .FlowX().ContentAlignY(0.5f).Enter())
                {
                    using (gui.Node().Enter())
                    {
                        gui.SetTextColor(Colors.TextMuted);
                        popup.Panel.DrawIcon(gui, 18);
                    }

                    gui.SetTextSize(15);
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.DrawText(popup.Panel.GetTitle());
                    gui.Node().Width(Size.Expand());
                    if (gui.IconButton(Icons.Cross, new Tooltip(UiText.Close)))
                    {
                        popupState.Close();
                        toBeRemoved = popup;
                        shouldDisposePanel = true;
                    }

                    gui.DrawRect(gui.CurrentNode.Rect.BottomCenter, gui.CurrentNode.Rect.Width, 1, Colors.Divider);
                }

            gui.SetClipShape(gui.CurrentNode.Rect.Center, shape);
            gui.SetClipRect(gui.CurrentNode.Rect);
            // Passes whether this popup is the topmost one and whether its height is Fit.
            PanelHost.Draw(gui, popup.Panel, invI == 0, true, null, popup.Height == Size.Fit);
        }

        if (toBeRemoved != null)
        {
            _popups.Remove(toBeRemoved);
            if (shouldDisposePanel)
                (toBeRemoved.Panel as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Disposes every remaining panel that implements IDisposable, then empties the stack.
    /// </summary>
    public void Dispose()
    {
        foreach (var popup in _popups)
        {
            (popup.Panel as IDisposable)?.Dispose();
        }

        _popups.Clear();
    }
}
