using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.Localization;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime.Ui;

// There is one connection per project and one for the account, and each reconnects on its own.
// This shows that, instead of showing a single connection state as if every project had one.
//
// What a person can do differs per project too, so the indicator names the project it happens in.
internal static class ConnectionIndicator
{
    // The offline text, rebuilt only when the counted seconds change.
    private sealed class Offline
    {
        /// <summary>
        /// -1 is never a real count, so the first draw always builds the text.
        /// </summary>
        public int Seconds = -1;
        public string Text = "";
    }

    private sealed class Texts
    {
        public int Unsaved;
        public string? ProjectName;
        /// <summary>
        /// -1 makes the first count always run. The count is redone when either the session's
        /// changes or the language change.
        /// </summary>
        public int UnsavedVersion = -1, UnsavedLocVersion = -1;
        public string UnsavedLabel = "", UnsavedSentence = "";
        /// <summary>
        /// Generation and session version of the account data the project name was last read at;
        /// (-1, -1) forces the first read.
        /// </summary>
        public (int Count, int Version) NameAt = (-1, -1);
        public readonly Offline Project = new(), Meta = new();
    }

    public static void Draw(Gui gui, AppScope appScope, ProjectScope? projectScope)
    {
        var popup = gui.GetPopup();
        // Cached per scoped GUI, so counts and texts survive from frame to frame.
        var texts = ScopedGui.Current.GetObj<Texts>();
        var meta = appScope.Meta?.Sync;
        // Without an account connection nothing is shown, not even a project that is down.
        if (meta == null)
            return;

        var projectDown = projectScope != null && IsDown(projectScope.Sync);
        var metaDown = IsDown(meta);
        // When both are up the chip disappears, and an open popup is closed so it does not
        // reappear by itself at the next drop.
        if (!projectDown && !metaDown)
        {
            popup.Close();
            return;
        }

        if (projectDown)
            CountUnsaved(texts, projectScope!);

        // With no project open, only the account connection exists, so its being down is shown as
        // fully offline.
        var offline = projectScope == null || projectDown;
        LayoutNode node;
        using (StatusChip.Enter(gui, offline ? MessageSeverity.Warning : null, Icons.CloudOff,
            offline ? UiText.Offline : UiText.AccountOffline, popup.IsOpen()))
        {
            node = gui.CurrentNode;

            // How many things are waiting to upload is only worth saying when there is something.
            if (projectDown && texts.Unsaved > 0)
            {
                gui.SetTextFont(Fonts.FontRegular);
                gui.SetTextColor(in Colors.TextMuted);
                gui.DrawText(texts.UnsavedLabel);
            }

            if (node.GetInteractable().OnClick())
                popup.Toggle();
        }

        if (!popup.IsOpen())
            return;

        // One frame a second keeps the counted seconds from going stale on a screen that is otherwise idle.
        gui.RequestFrameIn(1f);

        // The project's name is looked up again only when the account's data changes.
        if (projectScope != null)
        {
            var at = (meta.Generation, meta.Session.Version);
            if (texts.NameAt != at)
            {
                texts.NameAt = at;
                texts.ProjectName = appScope.FindProject(projectScope.ProjectId)?.Name;
            }
        }

        using var scope = popup.Enter(PopupPlacement.Anchored(node).Offset(0, 4));
        using var row = gui.Node().Name("connection-popup").Width(320).Padding(14).Gap(12).Enter();
        gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode);

        using (gui.Node().Enter())
        {
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.DrawText(UiText.Connection);
        }

        using (gui.Node().Width(Size.Expand()).Gap(10).Enter())
        {
            if (projectScope != null)
                DrawRow(gui, projectScope.Sync, texts.ProjectName ?? UiText.ThisProject, texts.Project);
            DrawRow(gui, meta, UiText.AccountAndProjectsList, texts.Meta);
        }

        using (gui.Node().Width(Size.Expand()).Height(1).Enter())
            gui.DrawBackgroundRect(in Colors.Divider);

        using (gui.Node().Width(Size.Expand()).Enter())
        {
            gui.SetTextSize(12);
            gui.SetWordWrap(WordWrap.SplitAnywhere);

            if (projectScope == null)
                gui.DrawText(UiText.ProjectsListStaysAsLoaded);
            else if (projectDown)
                // What would look lost lives on this device until the project accepts it again.
                gui.DrawText(texts.UnsavedSentence);
            else if (projectScope.Sync.State == ConnectionState.Open)
                // Only the account is offline: the project keeps working.
                gui.DrawText(UiText.ProjectKeepsWorking);
            else
                gui.DrawText(UiText.AccountChangesWait);
        }

        using (gui.Node().Width(Size.Expand()).ContentAlignX(1).Enter())
        {
            if (gui.Button(UiText.RetryNow, icon: Icons.Refresh))
            {
                // Only a connection that is not open is retried.
                if (meta.State != ConnectionState.Open) meta.Retry();
                // The project is retried only while it counts as down, that is, not open and with
                // a time it went offline.
                if (projectDown) projectScope!.Sync.Retry();
            }
        }
    }

    private static bool IsDown(ProjectSync sync)
    {
        // A connection that has never been open has no offline time, so a first connect does not
        // count as down.
        return sync.State != ConnectionState.Open && sync.OfflineSince != null;
    }

    private static void CountUnsaved(Texts texts, ProjectScope projectScope)
    {
        if (texts.UnsavedVersion == projectScope.Session.ChangeVersion
            && texts.UnsavedLocVersion == Loc.Version)
            return;

        texts.UnsavedVersion = projectScope.Session.ChangeVersion;
        texts.UnsavedLocVersion = Loc.Version;
        texts.Unsaved = 0;
        // Walks every changed object, which is why the count is cached against the change and
        // language versions.
        foreach (var _ in projectScope.Session.EnumerateChangedObjs())
            texts.Unsaved++;
        texts.UnsavedLabel = UiText.UnsavedSuffix(texts.Unsaved);
        texts.UnsavedSentence = texts.Unsaved switch
        {
            0 => UiText.ChangesStayOnDevice,
            1 => UiText.OneObjectUnsaved,
            _ => UiText.ObjectsUnsaved(texts.Unsaved),
        };
    }

    // Open shows as connected, failed as an error, and anything else as a warning: reconnecting
    // after a drop, or connecting for the first time.
    private static void DrawRow(Gui gui, ProjectSync sync, string name, Offline offline)
    {
        var color = Colors.Warning;
        var textColor = Colors.PendingText;
        var text = UiText.Reconnecting;
        if (sync.State == ConnectionState.Open)
        {
            color = Colors.Success;
            textColor = Colors.SuccessText;
            text = UiText.Connected;
        }
        else if (sync.State == ConnectionState.Failed)
        {
            color = Colors.Error;
            textColor = Colors.ErrorText;
            text = UiText.Failed;
        }
        else if (sync.OfflineSince == null)
        {
            text = UiText.Connecting;
        }

        using var row = gui.Node().Width(Size.Expand()).FlowX().Gap(10).Enter();

        using (gui.Node(8, 8).MarginTop(4).Enter())
            gui.DrawSdCircle(gui.CurrentNode.Rect.Center, 4).SolidColor(color);

        using (gui.Node().Width(Size.Expand()).Gap(2).Enter())
        {
            using (gui.Node().Width(Size.Expand()).FlowX().ContentAlignY(0.5f).Enter())
            {
                using (gui.Node().Width(Size.Expand()).Enter())
                {
                    gui.SetTextFont(Fonts.FontMedium);
                    gui.DrawText(name);
                }

                gui.SetTextSize(12);
                gui.SetTextColor(in textColor);
                gui.DrawText(text);
            }

            if (sync.State == ConnectionState.Open)
                return;

            gui.SetTextSize(12);
            gui.SetTextColor(in Colors.TextMuted);
            gui.SetWordWrap(WordWrap.SplitAnywhere);

            if (sync.OfflineSince is { } since)
            {
                // Whole seconds, truncated. The text is rebuilt only when that number changes, at
                // most once a second while the popup asks for frames.
                var seconds = (int)(ClientData.Time.GetUtcNow().UtcDateTime - since).TotalSeconds;
                if (offline.Seconds != seconds)
                {
                    offline.Seconds = seconds;
                    offline.Text = UiText.OfflineFor(Duration(seconds));
                }
                gui.DrawText(offline.Text);
            }

            if (sync.Problem is { } problem)
            {
                using (gui.Node().Width(Size.Expand()).Enter())
                    gui.DrawText(problem);
            }
        }
    }

    /// <summary>
    /// Rounds down to the largest whole unit: 59 gives "59 s", 125 gives "2 min", 7300 gives "2 h".
    /// </summary>
    private static string Duration(int seconds)
    {
        if (seconds < 60)
            return $"{seconds} s";
        if (seconds < 3600)
            return $"{seconds / 60} min";
        return $"{seconds / 3600} h";
    }
}
