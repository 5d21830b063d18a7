/*
 * Shows modal alerts drawn each frame as stacked popups over an input-blocking layer. ShowAlert
 * queues an entry and returns a task that completes when the entry's OnClose is called.
 * DrawAlerts, called every frame, draws every entry in list order, so the last entry is painted on
 * top. It removes at most one closed entry per frame, and otherwise moves a focused entry to the
 * end of the list. DrawAlert handles one popup: it opens the popup on its first frame, forces
 * focus on that frame, and reports whether a button or Escape closed it.
 */
using System.Numerics;
using RalnoNia;
using Torridor.Diagnostics;
using Torridor.Ui.Controls;

namespace Torridor.Ui.Host;

internal sealed class Alerts
{
    List<AlertEntry> alerts = [];

    /// <summary>
    /// Fire-and-forget variant: the returned task is dropped. Button id 1 is both the focused
    /// button and the one Escape triggers, so Escape works the same as clicking Ok.
    /// </summary>
    public void ShowOkAlert(SimpleAlertOptions alertOptions)
    {
        ShowAlert(new AlertOptions { Title = alertOptions.Title, BodyText = alertOptions.BodyText, Icon = alertOptions.Icon, FocusedButtonId = 1, ButtonIdTriggeredViaEscape = 1, Buttons = [new AlertButton { Id = 1, IsPrimary = true, Text = UiText.Ok }] });
    }

    public Task<AlertResult2> ShowAlert(AlertOptions alertOptions)
    {
        // Completed from AlertEntry.OnClose with the id of the button that closed the alert.
        TaskCompletionSource<AlertResult2> tsc = new ();
        Vector2 selfOffset = default;
        // Each new alert is offset from the last queued one by -80..79 pixels per axis, so the
        // offsets add up. For example, a third alert could sit at (30,-50)+(12,40)=(42,-10) from
        // the screen center. The first alert sits exactly at the center.
        if (alerts.Count > 0)
            selfOffset = alerts.Last().SelfOffset + new Vector2(Random.Shared.Next(-80, 80),  Random.Shared.Next(-80, 80));
        alerts.Add(new AlertEntry { AlertOptions = alertOptions, OnClose = alertResult => tsc.SetResult(alertResult), SelfOffset = selfOffset });
        return tsc.Task;
    }

    public void DrawAlerts(Gui gui)
    {
        using var _ = Systrace.BeginEvent("DrawAlerts");
        if (alerts.Count == 0)
            return;

        using var guiState = gui.EnterStateScope();
        gui.SetZIndex(ref ZIndexes.Menu);
        gui.BlockInputBehindPopup();

        // Only one index of each kind is kept; if two entries qualify in one frame, the later one
        // wins.
        int idxToRemove = -1;
        int idxToSwapToTop = -1;
        for (int i = 0; i < alerts.Count; i++)
        {
            var alert = alerts[i];
            var result = DrawAlert(gui, alert);
            if (result.OnClose)
            {
                alert.OnClose?.Invoke(new AlertResult2 { ButtonId = result.ButtonId });
                idxToRemove = i;
            }
            else if (result is { HasFocusWithin: true} && alerts.Count - 1 != i)
                idxToSwapToTop = i;
        }

        if (idxToRemove != -1)
        {
            alerts.RemoveAt(idxToRemove);
            // Returning here skips any reorder this frame, so a stale index is never used after
            // RemoveAt has shifted the list.
            return;
        }
        if (idxToSwapToTop != -1)
        {
            var alert = alerts[idxToSwapToTop];
            alerts.RemoveAt(idxToSwapToTop);
            alerts.Add(alert);
        }
    }


    static AlertResult DrawAlert(Gui gui, AlertEntry alertEntry)
    {
        AlertResult result = new AlertResult();
        AlertOptions alertOptions = alertEntry.AlertOptions;
        // The entry's reference hash keys the popup's GUI storage, so each alert keeps its own
        // popup and focus flag across frames even when the list is reordered.
        using var _ = gui.EnterDataScope(alertEntry.GetHashCode());
        var popup = gui.GetPopup();
        // Opened makes popup.Open run only on the entry's first drawn frame.
        if (!alertEntry.Opened)
        {
            popup.Open();
            alertEntry.Opened = true;
        }
        var popupPlacement = gui.OnAppScreen(0.5f, 0.5f, 0.5f, 0.5f).Offset(alertEntry.SelfOffset.X, alertEntry.SelfOffset.Y);
        using (var popupScope = popup.Enter(popupPlacement, Size.Pixels(370)))
        {
            var alertInteractable = popupScope.Node.Name("alert").GetInteractable().MakeFocusable(Interactions.RequestFocusOnClick);
            bool hasFocusWithin = alertInteractable.OnChildAny(Interactions.HasFocusWithin) || alertInteractable.HasFocus();
            result.HasFocusWithin = hasFocusWithin;
            gui.AnimatePopup(gui.CurrentNode);
            // Stored per entry with an initial value of true. It is cleared at the end of the
            // scope, so the forced focus requests below happen only on the first frame.
            ref bool focusRequested = ref gui.Storage.GetBool(true);
            if (focusRequested)
                alertInteractable.RequestFocus(FocusReason.Force);
            gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode);

            // An id of 0 turns Escape off. Escape counts only while focus is on or inside this
            // alert, so with several alerts open only the focused one closes.
            if (alertOptions.ButtonIdTriggeredViaEscape != 0 && hasFocusWithin && alertInteractable.OnKeyDown(Key.Escape))
            {
                result.ButtonId = alertOptions.ButtonIdTriggeredViaEscape;
                result.OnClose = true;
            }

            using var content = gui.Node().Width(Size.Expand()).Gap(30).Padding(20).Enter();
            using (gui.Node().Width(Size.Expand()).Gap(12).FlowX().Enter())
            {
                Icons.DrawIcon(gui, alertOptions.Icon, 22);
                using (gui.Node().Width(Size.Expand()).Gap(10).Enter())
                {
                    gui.SetWordWrap(WordWrap.NewLines);
                    gui.SetLineOverflowMode(LineOverflowMode.ClipWithEllipsis);
                    gui.SetTextSize(16);
                    gui.SetTextFont(Fonts.FontBold);
                    var titleLayouted = gui.PrepareTextLayouted(alertOptions.Title);
                    gui.SelectableText(ref titleLayouted);
                    gui.SetTextSize(13);
                    gui.SetTextFont(Fonts.FontRegular);
                    var bodyLayouted = gui.PrepareTextLayouted(alertOptions.BodyText);
                    gui.SelectableText(ref bodyLayouted);
                }
            }
            using (gui.Node().Width(Size.Expand()).Gap(12).ContentAlignX(1).FlowX().Enter())
            {
                foreach (var button in alertOptions.Buttons)
                {
                    var buttonControl = gui.Button(button.Text, button.IsPrimary);
                    // Only the button whose Id matches FocusedButtonId gets initial focus. If no
                    // button matches, focus stays on the alert itself.
                    if (focusRequested && alertOptions.FocusedButtonId == button.Id)
                        buttonControl.ValueInteractable.RequestFocus();
                    if (buttonControl.Value)
                    {
                        // If several buttons report a press in one frame, the last one in the
                        // Buttons order decides the result.
                        result.ButtonId = button.Id;
                        result.OnClose = true;
                    }
                }
            }
            focusRequested = false;
        }
        if (result.OnClose)
            popup.Close();
        return result;
    }
}
/// <summary>
/// Mutable per-alert state. Opened and SelfOffset persist across frames, and OnClose resolves the
/// caller's task.
/// </summary>
internal class AlertEntry
{
    public Action<AlertResult2> OnClose;
    public AlertOptions AlertOptions;
    public Vector2 SelfOffset;
    public bool Opened;
}
