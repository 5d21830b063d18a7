/*
 * Keeps an editable copy of a query's sorts and draws the toggle and popup that edit it. Each
 * frame it copies the query's sorts again if that array was replaced, appends a sort picked in an
 * earlier frame, and applies the popup's edits. Any change is written back as a new array, and the
 * set is told its query may have changed.
 */
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;

namespace Torridor.Ui.ObjectViews;

/// <summary>A view's sort button and the sorts editor it opens below it; each edit replaces the query's sorts.</summary>
internal sealed class ObjectSort
{
    private readonly List<QuerySort> _sorts = [];
    /// <summary>
    /// The array last copied from or written to the query, compared by reference only, so replacing
    /// the array is what triggers a re-read.
    /// </summary>
    private QuerySort[]? _readFrom;

    public void Draw(Gui gui, DbSession session, EntityDefinition entity, ObjectSet set)
    {
        var query = set.Query;
        if (query is null)
            return;
        // Sorts set from elsewhere, such as a column header or a revert, are read again.
        if (!ReferenceEquals(_readFrom, query.Sorts))
        {
            _readFrom = query.Sorts;
            _sorts.Clear();
            _sorts.AddRange(query.Sorts);
        }

        var popup = gui.GetPopup();
        var toggle = SortControl.DrawSortToggle(gui, session.ModelCollection, query.Sorts, popup.IsOpen());
        if (toggle.Changed)
            popup.Toggle();

        var sortable = SortControl.SortableFields(entity);
        var changed = false;
        var picker = gui.GetPicker<QuerySort?>();
        // The pick arrives in a frame after picker.Open; a pick whose field is already sorted is
        // dropped, so each field is sorted at most once.
        if (picker.TryGetPicked(out var picked) && picked is { } sort && _sorts.All(x => x.FieldId != sort.FieldId))
        {
            _sorts.Add(sort);
            changed = true;
        }

        if (popup.IsOpen())
        {
            using (popup.Enter(PopupPlacement.Anchored(toggle.LayoutNode, 1f, 1f, 1f, 0f).Offset(0, 4)))
            using (gui.Node().Width(420).Padding(12).Enter())
            {
                GuiControls.DrawPopupBackgroundBorderAndShadow(gui, gui.CurrentNode);
                // A true result opens the picker with a snapshot of the current sorts; the chosen
                // sort is added by the picked check above in a later frame.
                if (SortControl.DrawSorts(gui, sortable, _sorts, out var edited))
                    picker.Open(SortControl.PickSort(sortable, [.. _sorts]));
                changed |= edited;
            }
        }

        if (!changed)
            return;
        query.Sorts = [.. _sorts];
        // Recorded so the next frame does not take this write for a change made elsewhere and copy
        // it back.
        _readFrom = query.Sorts;
        set.QueryMightHaveChanged();
    }
}
