/*
 * Shows an object's history one page at a time, using pickers that carry host fetches across
 * frames. Whenever the host's change-set version differs from the one last fetched for, Draw
 * starts a fetch of the newest page. A picked result either becomes the refusal message or is
 * merged into the front of the shown entries. The "load more" button fetches older pages from the
 * last shown commit and appends them. The flags _loaded, _refusal and _reachedEnd decide whether
 * loading text, an error, or the entries and the button are drawn. DrawCommitLine and DrawEvent
 * are static and internal, and depend only on their arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using View = Torridor.BaseModel.Entities.View;

namespace Torridor.BaseModel.Ui.Controls;

// An object's change history, newest commit first, with timestamps and user attribution.
internal class HistoryWidget : IWidget
{
    
    /// <summary>
    /// Also used to detect the end of the history: any page shorter than 30 entries means no older
    /// commits remain.
    /// </summary>
    private const int PageSize = 30;
    
    private readonly DbSession _session;
    private readonly Guid _objId;
    
    private readonly List<ObjectHistoryEntry> _entries = [];
    
    /// <summary>
    /// Stays false until the first newest-page result arrives; until then only the loading text is
    /// drawn.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// The message from the latest newest-page fetch, or null if that fetch succeeded. While it is
    /// set, it replaces the whole list.
    /// </summary>
    private string? _refusal;
    private bool _reachedEnd;
    /// <summary>
    /// The host version the last newest-page fetch was started for. A mismatch in Draw triggers a
    /// new fetch.
    /// </summary>
    private int _changeSetVersion = -1;
    
    // The newest page, or the error message when the fetch fails.
    private async Task<(ObjectHistoryEntry[] Page, string? Refusal)> Newest()
    {
        // A failure is turned into an empty page plus its message, so the picker always yields a
        // tuple and never a faulted result.
        try
        {
            // CommitId.Newest asks for the history starting from the newest commit.
            return (await ClientData.Host.GetObjectHistory(_objId, CommitId.Newest, PageSize), null);
        }
        catch (Exception ex)
        {
            return ([], ex.Message);
        }
    }
    
    public HistoryWidget(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
    }

    /// <inheritdoc />
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var newestPicker = gui.GetPicker<(ObjectHistoryEntry[] Page, string? Refusal)>();
        var morePicker = gui.GetPicker<ObjectHistoryEntry[]>();
        
        // A save while the widget is open refetches the newest page instead of showing now-stale entries, unless a
        // fetch is still running.
        if (_changeSetVersion != ClientData.Host.ChangeSetVersion && !newestPicker.IsOpen())
        {
            // The version is recorded when the fetch starts. A save made during the fetch is
            // caught on a later frame, once the picker is closed.
            _changeSetVersion = ClientData.Host.ChangeSetVersion;
            newestPicker.Open(Newest());
        }

        if (newestPicker.TryGetPicked(out var pickedNewest))
        {
            // Assigned on every newest result, so a later successful fetch clears an earlier
            // error.
            _refusal = pickedNewest.Refusal;
            MergeNewest(pickedNewest.Page);
            _loaded = true;
        }
        
        if (morePicker.TryGetPicked(out var pickedOlder))
        {
            // An older page continues after the last shown commit, so it is appended at the end.
            _entries.AddRange(pickedOlder);
            _reachedEnd = pickedOlder.Length < PageSize;
        }

        using (gui.Node().Width(Size.Expand()).Height(Size.Fit).MinHeight(context.AvailableHeight).Gap(1f).Enter())
        {
            gui.SetTextSize(12f);
            // Returning inside the using block still disposes the node scope.
            if (!_loaded)
            {
                gui.DrawText(BaseModelText.LoadingHistory);
                return WidgetResult.None;
            }

            if (_refusal is not null)
            {
                gui.SetTextColor(Colors.TextMuted);
                gui.DrawText(_refusal);
                return WidgetResult.None;
            }
            
            foreach (var entry in _entries)
            {
                DrawEntry(gui, _session, entry);
            }
            
            // An entry must exist, because the last entry's commit id is where the older fetch
            // starts.
            if (!_reachedEnd && _entries.Count > 0 && GuiControls.Button(gui, UiText.LoadMore, false, morePicker.IsOpen()))
            {
                morePicker.Open(ClientData.Host.GetObjectHistory(_objId, _entries[^1].CommitId, PageSize));
            }
        }

        return WidgetResult.None;
    }
    
    /// <summary>
    /// Merges a newest-first page into the newest-first entries. Take shown ids 50, 49 and so on,
    /// and a page of 53, 52, 51, 50: newerCount reaches 3, and 53, 52, 51 go in front. If all 30
    /// page ids exceed 50, the entries are replaced by the page.
    /// </summary>
    private void MergeNewest(ObjectHistoryEntry[] page)
    {
        // The first load takes the page as is and sets the end flag from its length.
        if (_entries.Count == 0)
        {
            _entries.AddRange(page);
            _reachedEnd = page.Length < PageSize;
            return;
        }

        // Entries newer than the newest displayed commit go in front of the displayed ones.
        var newestLoaded = _entries[0].CommitId;
        var newerCount = 0;
        while (newerCount < page.Length && page[newerCount].CommitId > newestLoaded) newerCount++;

        if (newerCount == page.Length)
        {
            // The whole page is newer than what is shown, so there may be a gap: start over from this page.
            _entries.Clear();
            _entries.AddRange(page);
            _reachedEnd = page.Length < PageSize;
            return;
        }

        // Inserts nothing when newerCount is 0. _reachedEnd is left as it is, because the older
        // end of the list does not change.
        _entries.InsertRange(0, page.AsSpan(0, newerCount));
    }
    
    private static void DrawEntry(Gui gui, DbSession session, ObjectHistoryEntry entry)
    {
        using (gui.Node().Width(Size.Expand()).Height(Size.Fit).PaddingX(6f).PaddingY(4f).Gap(2f).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            if (interactable.OnHover())
            {
                gui.DrawSdBackgroundRect(3f).SolidColor(Colors.SurfaceSubtle);
            }
            
            DrawCommitLine(gui, session, entry.TimestampUtc, entry.UserId);
            
            foreach (var historyEvent in entry.Events)
            {
                DrawEvent(gui, session, historyEvent);
            }
        }
    }
    
    // The commit's local time and, when the author is a user object, the user's name.
    internal static void DrawCommitLine(Gui gui, DbSession session, DateTime timestampUtc, Guid userId)
    {
        using (gui.Node().Width(Size.Expand()).Height(Size.Fit).FlowX().Gap(6f).Enter())
        {
            gui.SetTextColor(Colors.TextHint);
            // Converted from UTC to local time and formatted as day, abbreviated month, year and
            // 24-hour time.
            gui.DrawText(timestampUtc.ToLocalTime().ToString("dd MMM yyyy HH:mm"));
            
            // The name is drawn only when the author id resolves to the User type; any other id
            // shows just the time.
            if (session.GetTypId(userId) == User.TypId)
            {
                GuiControls.DrawFrameText(gui, session, 
                    BuiltInValueAccessors.GetStringFldValueForFrame(session, userId, User.Fields.Name));
            }
        }
    }
    
    internal static void DrawEvent(Gui gui, DbSession session, HistoryEvent historyEvent)
    {
        using (gui.Node().Width(Size.Expand()).Height(Size.Fit).FlowX().Gap(6f).Enter())
        {
            gui.SetTextColor(Colors.TextHeader);
            switch (historyEvent.Type)
            {
                // Creation and deletion are plain words, not field names.
                case ChangeKind.Creation:
                    gui.DrawText(UiText.Created);
                    break;
                
                case ChangeKind.Deletion:
                    gui.DrawText(UiText.Deleted);
                    break;
                
                // Element adds and removes show the field name and the word Added or Removed, with
                // no values.
                case ChangeKind.MultiValueFieldElementAdd:
                case ChangeKind.MultiValueFieldElementRemove:
                    gui.DrawText(FieldName(session, historyEvent.FldId));
                    gui.SetTextColor(Colors.TextHint);
                    gui.DrawText(historyEvent.Type == ChangeKind.MultiValueFieldElementAdd ? BaseModelText.Added : BaseModelText.Removed);
                    break;
                
                // Any other change shows the field name with its old and new values as selectable
                // text, separated by a chevron.
                default:
                    gui.DrawText(FieldName(session, historyEvent.FldId));
                    
                    using (gui.Node().FlowX().Gap(6f).Enter())
                    {
                        gui.SetTextColor(Colors.TextHint);
                        var oldText = gui.PrepareTextLayouted(historyEvent.OldValue);
                        GuiControls.SelectableText(gui, ref oldText);
                        Icons.DrawIcon(gui, Icons.ChevronRight, 9f);
                        var newText = gui.PrepareTextLayouted(historyEvent.NewValue);
                        GuiControls.SelectableText(gui, ref newText);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Falls back to the id's string form when the field is not in the session's model collection.
    /// </summary>
    private static string FieldName(DbSession session, Guid fldId)
        => session.ModelCollection.TryGetById(fldId, out IField? field) ? field.Label : fldId.ToString();
}
