/*
 * Draws the home screen that lists the signed-in user's projects as cards, with a title bar,
 * history navigation and actions to create, upload or download projects. Each frame, Draw first
 * calls UpdateCards, which rebuilds a sorted, preformatted card array only when its cache key
 * changes. Draw then reads that array and the cached count and "back to" texts. Depending on the
 * sync's connection state, it shows a status panel, an empty-state panel, or a header above a
 * wrapping grid of cards. Uploads and backup downloads run asynchronously through ClientData.Run
 * and report their outcome as notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Client.Shared.Ui;
using Torridor.Core;
using Torridor.Data.Localization;
using Torridor.DirectoryModel;
using Torridor.DirectoryModel.Entities;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Fonts;

namespace Torridor.Client.AppLifetime.Ui;

/// <summary>Your projects, as cards. The home screen whenever no project is open.</summary>
internal class ProjectsOverview
{
    /// <summary>Reads the sync's projection — non-blocking, like everything on the UI thread.</summary>
    public void Draw(Gui gui, AppScope appScope)
    {
        // Runs before any layout so that the card array, the count text and the reset of _backFor
        // are current for everything drawn below in the same frame.
        UpdateCards(appScope);

        using (gui.Node(Size.Expand()).Enter())
        {
            // The back and forward shortcuts are handled here as well as through the history
            // buttons, so keyboard navigation keeps working while the overview covers a project.
            if (appScope.Shortcuts.IsInvoked(
                gui, Torridor.Client.Shared.Commands.ShortcutActions.NavigateBackwards))
                appScope.History.GoBack(appScope);
            if (appScope.Shortcuts.IsInvoked(
                gui, Torridor.Client.Shared.Commands.ShortcutActions.NavigateForward))
                appScope.History.GoForward(appScope);
            using (TitleBar.Enter(gui, appScope))
            {
                MainChrome.DrawHistoryButtons(gui, appScope);

                // The back link appears only while a project is still open behind the overview,
                // and clicking it just hides the overview again.
                if (appScope.Project is { } project)
                {
                    using (gui.Node().Height(30).PaddingX(5).Gap(7).FlowX().ContentAlignY(0.5f).Enter())
                    {
                        var interactable = gui.CurrentNode.GetInteractable();
                        if (interactable.OnClick(MouseButtons.Left)) appScope.ShowProjectsOverview = false;
                        if (interactable.OnHover()) gui.DrawSdBackgroundRect(5).SolidColor(Colors.SurfaceHover);

                        Icons.DrawIcon(gui, Icons.ArrowLeft, 16);

                        // Rebuilds the back text only when it was made for a different project, or
                        // after UpdateCards cleared _backFor. If FindProject returns null,
                        // _backFor stays unchanged, so the lookup is retried next frame while the
                        // previous text is drawn.
                        if (_backFor != project.ProjectId
                            && appScope.FindProject(project.ProjectId) is { } current)
                        {
                            _backFor = project.ProjectId;
                            _backText = UiText.BackTo(current.Name);
                        }
                        gui.SetTextColor(Colors.TextSecondary).SetTextSize(13)
                            .DrawText(_backText);
                    }
                }

                ConnectionIndicator.Draw(gui, appScope, null);

                gui.Node().Width(Size.Expand());
                MainChrome.DrawUserAvatar(gui, appScope);
            }

            using (gui.Node(Size.Expand()).Gap(16).Margin(10).Padding(30).Enter())
            {
                // The rounded rectangle is built at the node's size and then moved onto the node's
                // center, so the island covers exactly this node.
                var rect = SdShape.RectangleRounded(
                    gui.CurrentNode.Rect.Size, 5).Move(gui.CurrentNode.Rect.Center);
                UiIslandDrawing.DrawUiIsland(gui, rect);

                // Waiting for the first server answer would flash the empty state at
                // everyone; an offline folder we can see still gets its cards.
                var sync = appScope.Meta?.Sync;
                // Without a sync, the island is drawn empty.
                if (sync is null) return;
                // A sync that is not open and has no OfflineSince gets the status panel instead.
                // One that went offline falls through and keeps showing whatever cards UpdateCards
                // last built.
                if (sync is not { State: ConnectionState.Open }
                    && sync.OfflineSince is null)
                {
                    DrawNotOpen(gui, sync);
                    return;
                }

                // The cards are also empty when UpdateCards found no signed-in user, so that case
                // reaches the empty state too.
                if (_cards.Length == 0)
                {
                    DrawEmpty(gui, appScope, CreateRefusal(appScope));
                    return;
                }

                using (gui.Node().Width(Size.Expand()).FlowX().Gap(8).ContentAlignY(0.5f).Enter())
                {
                    gui.SetTextSize(20).SetTextFont(FontSemiBold).DrawText(UiText.Projects);
                    gui.SetTextFont(FontRegular).SetTextColor(Colors.TextHint).DrawText(_countText);
                    gui.Node().Width(Size.Expand());

                    // A non-null refusal both disables the two buttons and becomes their tooltip;
                    // with no refusal, the tooltip is default.
                    var refusal = CreateRefusal(appScope);
                    var uploadControl = gui.Button(
                        UiText.UploadProjectButton, false, disabled: refusal is not null, icon: Icons.Upload);
                    gui.AddTooltip(uploadControl.LayoutNode, refusal is null ? default : new Tooltip(refusal));
                    if (uploadControl) UploadProject(appScope);
                    var newControl = gui.Button(
                        UiText.NewProjectButton, true, disabled: refusal is not null, icon: Icons.Plus);
                    gui.AddTooltip(newControl.LayoutNode, refusal is null ? default : new Tooltip(refusal));
                    if (newControl) Ext.OpenPopupWizard(
                        gui, new NewProjWizard(appScope), UiText.NewProject);
                }

                using (gui.Node(Size.Expand()).FlowX().Gap(16).Wrap().Enter())
                    for (var id = 0; id < _cards.Length; id++)
                    {
                        // The data scope is keyed by the card's position in the sorted array, so
                        // after a re-sort a scope follows the slot, not the project.
                        gui.SetDataScope((TagId)id);
                        DrawCard(gui, appScope, _cards[id]);
                    }
            }
        }
    }

    /// <summary>
    ///     Rebuilds the cards only when the server could have changed something:
    ///     projects and — because "last opened" is measured against your own clock
    ///     — the day. Everything else on this screen lives in
    ///     <see cref="ConnectionIndicator"/> or is static.
    /// </summary>
    private void UpdateCards(AppScope appScope)
    {
        // Without a sync or user, the cards are cleared every frame; the cache-key fields are left
        // as they were.
        if (appScope.Meta?.Sync is not { } sync || appScope.CurrentUser is not { } user)
        {
            _cards = Array.Empty<Card>();
            return;
        }

        // The cache key is the connection, the session version, the sync generation, the local day
        // and the localization version. For example, passing midnight changes DateTime.Today, so a
        // card reading "today at 14:05" is reformatted as yesterday's text.
        if (sync.Id == _connectionId && sync.Session.Version == _version
            && sync.Generation == _generation && DateTime.Today == _day
            && Loc.Version == _locVersion) return;

        _connectionId = sync.Id;
        _version = sync.Session.Version;
        // Cards formatted their access dates a day (and maybe a culture) ago.
        _locVersion = Loc.Version;
        // Clearing _backFor makes Draw rebuild the back text on its next pass, picking up a
        // renamed project or a new culture.
        _backFor = Guid.Empty;
        _generation = sync.Generation;
        _day = DateTime.Today;
        var cards = new List<Card>();
        foreach (var project in user.Projects)
        {
            var lastAccess = project.MembersLink(user).LastAccessedAt;
            // A default timestamp means the user has never opened the project. It becomes null,
            // which DescribeAccess turns into the "never opened" text.
            DateTime? accessedAt = lastAccess != default ? lastAccess : null;
            var members = project.Members.Count;
            cards.Add(new Card(project, accessedAt,
                UiText.MemberCount(members), DescribeAccess(accessedAt)));
        }
        // Most recently opened comes first, and never-opened projects sort last through
        // DateTime.MinValue. Ties are broken by name ignoring case: one opened today, then
        // never-opened "beta" and "Alpha", ends up ordered as that one, Alpha, beta.
        _cards = cards.OrderByDescending(card => card.LastAccess ?? DateTime.MinValue)
            .ThenBy(card => card.Project.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        _countText = _cards.Length.ToString();
    }

    /// <summary>
    /// Days are counted between local calendar dates, not as 24-hour spans. A stamp at 23:50
    /// yesterday, read at 00:10 today, gives days 1, which is "yesterday". Seven or more days fall
    /// through to the culture's short date.
    /// </summary>
    private static string DescribeAccess(DateTime? utc)
    {
        if (utc is not { } stamp) return UiText.NeverOpened;

        var local = stamp.ToLocalTime();
        var days = (int)(DateTime.Today - local.Date).TotalDays;
        return days switch
        {
            0 => UiText.TodayAt(local.ToString("t", Loc.Culture)),
            1 => UiText.Yesterday,
            < 7 => UiText.DaysAgo(days),
            _ => local.ToString("d", Loc.Culture),
        };
    }

    private static void DrawCard(Gui gui, AppScope appScope, Card card)
    {
        // The whole card is one interactable: a left click opens the project by its ObjId, and a
        // context click opens the download menu.
        using (gui.Node().Name("project-card").Width(320).Padding(16).Gap(12).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            gui.DrawSdBackgroundRect(10).Stroke(
                interactable.OnHover() ? Colors.BorderHover : Colors.BorderSubtle, 1);
            if (interactable.OnHover()) gui.SetCursor(PgCursor.Pointer);

            // The click opens the project; this method itself does not hide the overview.
            if (interactable.OnClick(MouseButtons.Left)) appScope.OpenProject(card.Project.ObjId);
            if (interactable.OnContextClick()) OpenContextMenu(gui, appScope, card.Project);

            using (gui.Node().Gap(12).FlowX().ContentAlignY(0.5f).Enter())
            {
                ProjectIcon.Draw(gui, card.Project.Shorthand,
                    ProjectIcon.HueOf(card.Project.Color), 32);
                gui.SetTextFont(FontSemiBold).SetTextSize(14).DrawText(card.Project.Name);
            }

            gui.SetTextColor(Colors.TextLabel).DrawText(card.MembersText);

            using (gui.Node().Height(1).Width(Size.Expand()).Enter())
                Drawing.DrawBackgroundRect(gui, Colors.SurfaceActive);

            using (gui.Node().Width(Size.Expand()).FlowX().ContentAlignY(0.5f).Enter())
            {
                gui.SetTextColor(Colors.TextMuted)
                    .DrawText(card.LastAccessText);
                gui.Node().Width(Size.Expand());

                // The "open now" badge marks the card whose project is the one currently open
                // behind the overview.
                if (appScope.Project?.ProjectId == card.Project.ObjId)
                    using (gui.Node().PaddingX(8).PaddingY(3).Enter())
                    {
                        gui.DrawSdBackgroundRect(4).SolidColor(Colors.Selection);
                        gui.SetTextColor(Colors.Accent).DrawText(UiText.OpenNow);
                    }
            }
        }
    }

    private static void OpenContextMenu(
        Gui gui, AppScope appScope, Project project)
    {
        // The download opens its own project connection rather than using the open project's.
        // Because the connection is declared inside the step block, it is disposed when that block
        // ends, before the save dialog appears.
        gui.OpenContextMenu(c => c.Add(UiText.DownloadProject, Icons.Download,
            () => Torridor.Ui.Host.ClientData.Run(UiText.DownloadProject, async () =>
            {
                byte[] backup;
                using (Torridor.Ui.Host.ClientData.Step(UiText.DownloadingProject(project.Name)))
                {
                    var transport = await appScope.Server.Connect(
                        project.ObjId, CancellationToken.None);
                    await using var connection = new ProjectConnection(
                        transport, appScope.MessageLog.For("Backup"));
                    backup = await connection.ServerProcedures.DownloadBackup();
                }
                // Save returns false when nothing was written, for example when the dialog is
                // cancelled; in that case no notification is shown.
                if (await Torridor.Ui.Host.ClientData.Files.Save(project.Name + ".torridor", backup))
                    appScope.Notifications.Show(MessageSeverity.Success,
                        UiText.ProjectDownloaded, UiText.ProjectWasSaved(project.Name));
            })));
    }

    /// <summary>
    /// Cancelling the file picker, or having no sync at that moment, ends the task silently. The
    /// new project is named after the file without its extension, so "Plan.torridor" becomes
    /// "Plan".
    /// </summary>
    private static void UploadProject(AppScope appScope) =>
        Torridor.Ui.Host.ClientData.Run(UiText.UploadProject, async () =>
        {
            if (await Torridor.Ui.Host.ClientData.Files.Open("torridor") is not { } file
                || appScope.Meta?.Sync is not { } sync) return;

            CreateProjectResult result;
            using (Torridor.Ui.Host.ClientData.Step(UiText.UploadingFile(file.Name)))
                result = await sync.DirectoryProcedures.UploadProject(
                    file.Bytes, Path.GetFileNameWithoutExtension(file.Name));
            // The result's Error text is shown as-is in the failure notification.
            if (result.Error is null)
                appScope.Notifications.Show(MessageSeverity.Success,
                    UiText.ProjectUploaded, UiText.UploadedAsNewProject(file.Name));
            else
                appScope.Notifications.Show(MessageSeverity.Error,
                    UiText.UploadFailed, result.Error.Value);
        });

    /// <summary>
    /// Centers the panel inside the island node. The heading is "failed" for a Failed state;
    /// otherwise it is "loading" once the RPC endpoint is connected, or "connecting" before that.
    /// </summary>
    private static void DrawNotOpen(Gui gui, ProjectSync meta)
    {
        gui.CurrentNode.ContentAlign(0.5f, 0.5f);
        using (gui.Node().MaxWidth(560).Gap(12).Enter())
        {
            gui.DrawText(meta.State == ConnectionState.Failed
                ? UiText.CouldNotLoadProjects
                : (meta.RpcEndpoint.IsConnected ? UiText.LoadingProjects : UiText.ConnectingDots));
            // The reason is the whole story — hiding it behind a bare "Could not
            // load" left dead-ended users with nothing to relay to an operator.
            if (meta.Problem is { } reason)
                gui.SetTextSize(12).SetTextColor(Colors.TextHint).SetWordWrap(WordWrap.Anywhere)
                    .DrawText(reason);
            // Retry is offered only in the Failed state; while the connection is still being set
            // up, the panel just waits.
            if (meta.State == ConnectionState.Failed
                && gui.Button(UiText.Retry, widthExpand: true)) meta.Retry();
        }
    }

    /// <summary>
    /// Returns null, leaving the buttons enabled, when there is no sync or the session may run
    /// CreateProjects. Otherwise the message is built once and then reused from _refusal for the
    /// rest of this instance's life.
    /// </summary>
    private string? CreateRefusal(AppScope appScope) =>
        appScope.Meta?.Sync is not { } sync
        || Access.CanRun(sync.Session, DirectoryModelCommands.CreateProjects)
            ? null
            : _refusal ??= UiText.CommandNotGranted(
                DirectoryModelCommands.CreateProjects.Name);

    /// <summary>
    ///     A fresh account is connected to nothing, so the list is empty — but
    ///     words alone don't help anyone start. Creating brings the owner back;
    ///     copying the address is the other half of the deal, since somebody has
    ///     to send the invite that makes this list non-empty.
    /// </summary>
    private static void DrawEmpty(Gui gui, AppScope appScope, string? refusal)
    {
        // The empty state shows two panels side by side: one for starting a project and one for
        // joining through an invite.
        gui.SetTextSize(20).SetTextFont(FontSemiBold).DrawText(UiText.Projects);
        gui.SetTextSize(13);

        using (gui.Node().Width(Size.Expand()).Gap(16).FlowX().Enter())
        {
            using (gui.Node().Width(Size.Expand()).Padding(16).Gap(10).Enter())
            {
                gui.DrawSdBackgroundRect(10).Stroke(Colors.BorderSubtle, 1);
                gui.SetTextFont(FontSemiBold).DrawText(UiText.CreateAProject);
                gui.SetTextFont(FontRegular).SetTextColor(Colors.TextLabel)
                    .DrawText(UiText.StartEmptyProject);
                using (gui.Node().Gap(8).FlowX().Enter())
                {
                    // Uses the same refusal rule as the header buttons, so both disable and
                    // explain themselves together.
                    var newControl = gui.Button(
                        UiText.NewProject, true, disabled: refusal is not null);
                    gui.AddTooltip(newControl.LayoutNode, refusal is null ? default : new Tooltip(refusal));
                    if (newControl) Ext.OpenPopupWizard(
                        gui, new NewProjWizard(appScope), UiText.NewProject);
                    var uploadControl = gui.Button(UiText.UploadProject, false, disabled: refusal is not null,
                        icon: Icons.Upload);
                    gui.AddTooltip(uploadControl.LayoutNode, refusal is null ? default : new Tooltip(refusal));
                    if (uploadControl)
                        UploadProject(appScope);
                }
            }

            using (gui.Node().Width(Size.Expand()).Padding(16).Gap(10).Enter())
            {
                gui.DrawSdBackgroundRect(10).Stroke(Colors.BorderSubtle, 1);
                // With no signed-in user, an empty email is shown and copied.
                var account = appScope.CurrentUser?.Email ?? "";
                gui.SetTextFont(FontSemiBold).DrawText(UiText.JoinAProject);
                gui.SetTextFont(FontRegular).SetTextColor(Colors.TextLabel)
                    .DrawText(UiText.AskOwnerToInvite(account));
                // The copied text is exactly the address shown in the invite hint above.
                if (gui.Button(UiText.CopyEmail)) Torridor.Client.Shared.Ui.GuiExtensions.CopyToClipboard(account);
            }
        }
    }

    /// <summary>
    /// Holds strings that are formatted once in UpdateCards, so Draw never formats dates or counts
    /// per frame.
    /// </summary>
    private readonly record struct Card(
        Project Project, DateTime? LastAccess, string MembersText, string LastAccessText);

    /// <summary>
    /// The fields from _connectionId through _generation, together with _day and _locVersion, form
    /// the cache key that UpdateCards compares before rebuilding the cards.
    /// </summary>
    private Guid _connectionId;
    private DateTime _day;
    /// <summary>
    /// Names the project that _backText was built for; Draw compares it with the open project to
    /// decide whether to rebuild.
    /// </summary>
    private Guid _backFor;
    private string? _refusal;
    private Card[] _cards = Array.Empty<Card>();
    private string _countText = "";
    private int _version = -1;
    private int _locVersion = -1;
    private int _generation = -1;
    private string _backText = "";
}
