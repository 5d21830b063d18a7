using System;
using RalnoNia;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime.Ui;

/// <summary>
/// The app's notification stack: a column anchored to the bottom-right corner and
/// drawn above menus. Busy activities get a row with a spinner, their status lines
/// and, where the wait allows it, a cancel or stop-waiting link. Notifications get a
/// row with an icon, a bold title with a hint-colored count, a description, an
/// optional action link and a dismiss cross. Rows slide in from the right by
/// animating their <see cref="LayoutNode.SelfOffsetX"/>. Non-error notifications
/// dismiss themselves after a few seconds unless hovered; clicking a row that has
/// detail text opens it in an alert.
/// </summary>
internal static class Notifications
{
    private const float AutoDismissSeconds = 4;
    private const float SlideDuration = 0.25f;

    public static void Draw(Gui gui, AppScope appScope) {
        using var marker = Systrace.BeginEvent("DrawNotifications");

        // Auto-dismiss everything but errors — errors stay until acted on or
        // cleared.
        var items = appScope.Notifications.Items;
        // Only errors are exempt, and the age runs from TimeStamp, which hovering keeps resetting,
        // so a hovered row never reaches the four-second cutoff.
        items.RemoveAll(x => x.Severity != MessageSeverity.Error && ClientData.Time.GetElapsedTime(x.TimeStamp).TotalSeconds > AutoDismissSeconds);

        // The smallest number of seconds until something changes on its own; it stays at
        // float.MaxValue when nothing is pending, and then no extra frame is requested.
        var nextDeadline = float.MaxValue;
        // Anchored to the parent's bottom-right corner and pulled 20 units back in from both
        // edges; rows stack with a gap of 10.
        using var stack = gui.Node().PositionRelativeToParent(1f, 1f, 1f, 1f).Gap(10).SelfOffset(new(-20)).Enter();
        gui.SetZIndex(ref ZIndexes.Menu);

        // Drop activities whose scope is no longer alive.
        var activities = appScope.Notifications.Activities;
        // Activities with no scope are kept; only a scope that exists and is no longer alive drops
        // the activity.
        activities.RemoveAll(x => x.Scope is { IsAlive: false });
        // Busy activities ride the stack as plain (non-notification) rows while
        // they have waits.
        foreach (var activity in activities) {
            // An activity with no waits draws nothing and adds no deadline.
            if (activity.Waits.Count != 0) {
                var earliest = activity.Waits[0];
                // The outermost wait is what the user can do about it, so its
                // kind alone decides whether the row may be shown at once.
                var latest = activity.Waits[^1];
                var cancellable = latest.Kind is WaitKind.Cancellable or WaitKind.Disposable;
                // A new activity shows its row only after a brief delay, unless
                // it can be canceled.
                const float BusySpinnerDelay = 0.3f;
                // For example, an activity busy for 0.1 s gives a delay of 0.2 s, so the row stays
                // hidden and a frame is asked for in 0.2 s.
                var delay = BusySpinnerDelay - (float)ClientData.Time.GetElapsedTime(activity.BusySince).TotalSeconds;
                if (delay > 0 && !cancellable) {
                    nextDeadline = Math.Min(nextDeadline, delay);
                    // Skipping here also skips EnterDataAndStateScope, so the slide-in state
                    // starts at zero when the row first appears.
                    continue;
                }
                // Zero makes the final request ask for a frame right away, so the spinner keeps
                // animating while a row is visible.
                nextDeadline = 0;

                using var rowLayout = gui.Node().Padding(13, 11).MinWidth(360).Gap(9).SelfOffsetX(Offset.Percentage(1f)).FlowX().ContentAlignY(0.5f).Enter();
                // Keying the state by the activity id keeps each row's slide progress with its own
                // activity when others are added or removed.
                using var rowScope = gui.EnterDataAndStateScope(activity.Id);

                // The slide state starts at 0 and climbs to 1 over SlideDuration; blend alpha
                // follows it, so the row fades in as it slides.
                ref var shown = ref gui.Storage.GetFloat(0f);
                Motion.Progress(gui, ref shown, 1f, SlideDuration, float.MaxValue);
                // The row slides in from the right as it is shown.
                gui.CurrentNode.LerpSelfOffsetX(Offset.Percentage(0f), shown);
                gui.SetBlendColor(new PgColor(1, 1, 1, shown));
                gui.SetTextColor(Colors.Text);
                gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode, false);

                using (gui.EnterDataScope("spinner"))
                    gui.DrawSpinner(14, Colors.Text);

                using (gui.Node().Gap(2).Enter()) {
                    // The title falls back to the latest non-passive status, else
                    // the earliest; the other statuses follow on a hint line.
                    var title = activity.Title ?? (latest.Kind != WaitKind.Passive ? latest.Status : earliest.Status);
                    gui.SetTextFont(Fonts.FontMedium);
                    gui.DrawText(title);
                    // Neither status is repeated when it is already the title, and passive
                    // statuses only show as the earliest one.
                    var showsEarliest = earliest.Kind == WaitKind.Passive && earliest.Status != title;
                    var showsLatest = latest.Kind != WaitKind.Passive && latest.Status != title;
                    if (showsEarliest || showsLatest) {
                        using (gui.Node().FlowX().Gap(5).Enter()) {
                            gui.SetTextFont(Fonts.FontRegular);
                            gui.SetTextColor(Colors.TextHint);
                            if (showsEarliest)
                                gui.DrawText(earliest.Status);
                            if (showsEarliest && showsLatest)
                                gui.DrawText("·");
                            if (showsLatest)
                                gui.DrawText(latest.Status);
                        }
                    }
                }

                if (latest.Kind != WaitKind.Passive) {
                    // An expanding spacer pushes the link to the right edge of the row.
                    gui.Node().Width(Size.Expand());
                    var stopLink = latest.Kind == WaitKind.Cancellable ? UiText.Cancel : UiText.StopWaiting;
                    if (gui.Link(stopLink,  color: Colors.Text,  hoverColor: Colors.TextHint)) {
                        activity.Cancel();
                        // Skipping a plain wait is a rare, low-stakes choice, so
                        // say what the skip means; canceling does its own work,
                        // so it stays silent here.
                        if (latest.Kind != WaitKind.Cancellable)
                            appScope.Notifications.Show(MessageSeverity.Info, activity.Title is { } t
                                ? UiText.StoppedWaitingFor(t) : UiText.StoppedWaiting,
                                UiText.ServerMayStillComplete);
                    }
                }
            }
        }

        var dismissIndex = -1;
        for (var i = 0; i < items.Count; i++) {
            var notification = items[i];
            // Unlike activity rows, these rows do not center their content vertically, so the
            // multi-line text block aligns from the top.
            using var rowLayout = gui.Node().Padding(13, 11).MinWidth(360).Gap(9).SelfOffsetX(Offset.Percentage(1f)).FlowX().Enter();
            using var rowScope = gui.EnterDataAndStateScope(notification.Id);

            var interactable = gui.CurrentNode.GetInteractable();
            if (interactable.OnHover()) {
                notification.TimeStamp = ClientData.Time.GetTimestamp();
                // Notification is written back by index, which indicates a copy was changed and
                // not the stored entry.
                items[i] = notification;
            }
            if (notification.Severity != MessageSeverity.Error)
                nextDeadline = Math.Min(nextDeadline, AutoDismissSeconds - (float)ClientData.Time.GetElapsedTime(notification.TimeStamp).TotalSeconds);
            // An empty Detail means the row has nothing to open, so clicks do nothing.
            if (interactable.OnClick(MouseButtons.Left) && notification.Detail != "")
                ScopedGui.Current.Alerts.ShowOkAlert(new SimpleAlertOptions { Icon = IconOf(notification), Title = notification.Title, BodyText = notification.Detail });

            ref var shown = ref gui.Storage.GetFloat(0f);
            Motion.Progress(gui, ref shown, 1f, SlideDuration, float.MaxValue);
            gui.CurrentNode.LerpSelfOffsetX(Offset.Percentage(0f), shown);
            gui.SetBlendColor(new PgColor(1, 1, 1, shown));
            gui.SetTextColor(Colors.Text);
            gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode, false);

            Icons.DrawIcon(gui, IconOf(notification), 14);
            using (gui.Node().Enter()) {
                using (gui.Node().FlowX().Gap(6).Enter()) {
                    gui.SetTextFont(Fonts.FontMedium);
                    gui.DrawText(notification.Title);
                    if (notification.Count > 1) {
                        gui.SetTextColor(Colors.TextHint);
                        gui.DrawText(notification.CountText);
                    }
                }
                gui.SetTextFont(Fonts.FontRegular);
                gui.DrawText(notification.Description);
            }

            gui.Node().Width(Size.Expand());
            if (notification.Action is { } action) {
                if (gui.Link(action.Label,  color: Colors.Text,  hoverColor: Colors.TextHint)) {
                    action.Execute();
                    // Only the index is recorded; removing inside the loop would shift later rows
                    // while they are being drawn.
                    dismissIndex = i;
                }
            }

            // A small cross always closes the row, in addition to any action.
            using (gui.Node(14).Enter()) {
                // Taken from the 14-unit icon node, so the hover highlight covers only the icon,
                // while the 25x25 node around it gives a larger area to click.
                var rect = gui.CurrentNode.Rect;
                using (gui.Node(25, 25).PositionRelativeToParent(.5f, .5f).Enter()) {
                    var hoverInteractable = gui.CurrentNode.GetInteractable();
                    if (hoverInteractable.OnClick(MouseButtons.Left))
                        dismissIndex = i;
                    if (hoverInteractable.OnHover())
                        gui.DrawSdRect(rect, 2).SolidColor(Colors.SurfaceHover);
                }
                Icons.DrawCross(gui, gui.CurrentNode.Rect.Center, 10, 1, Colors.TextMuted);
            }
        }
        // Only one row is removed per frame; when several clicks register, the last one wins.
        if (dismissIndex != -1)
            items.RemoveAt(dismissIndex);

        if (nextDeadline != float.MaxValue)
            Drawing.RequestFrameIn(gui, Math.Max(nextDeadline, 0));
    }

    private static string IconOf(in Notification notification)
        => notification.Icon ?? SeverityStyle.Of(notification.Severity).Icon;
}
