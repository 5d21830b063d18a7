using Torridor.Data.DatabaseLayer;
using RalnoNia;
using Torridor.Ui.Host;
using Torridor.Data.Model;
using Torridor.Ui.Controls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// A view's selection: which objects of the set are selected, and the anchor of the shift range.
/// </summary>
internal sealed class ObjectSelection
{
    public readonly HashSet<Guid> Selected = new();
    public Guid Anchor { get; set; }

    public bool Contains(Guid objId) => Selected.Contains(objId);

    public void Select(Guid objId)
    {
        Selected.Clear();
        Selected.Add(objId);
        Anchor = objId;
    }

    public void Toggle(Guid objId)
    {
        // Remove returns false when the id was absent, in which case it is added; the anchor moves
        // in either case.
        if (!Selected.Remove(objId))
            Selected.Add(objId);
        Anchor = objId;
    }

    /// <summary>
    /// The selection a click performs: adds or toggles under control, selects the range from the anchor
    /// under shift, otherwise selects the one object.
    /// </summary>
    public void Click(Gui gui, ObjectSet set, Guid objId)
    {
        var control = gui.Input.OnControlHold();
        // A shift click only forms a range when both the anchor and the clicked object are
        // visible; otherwise it falls through to a plain or control click.
        if (gui.Input.OnShiftHold())
        {
            var anchorIndex = set.VisibleIndexOf(Anchor);
            if (anchorIndex >= 0)
            {
                var index = set.VisibleIndexOf(objId);
                if (index >= 0)
                {
                    // Control with shift adds the range to the existing selection instead of
                    // replacing it.
                    if (!control)
                        Selected.Clear();
                    // Inclusive in both directions: anchor 5 and click 2 select rows 2 to 5.
                    // Non-object rows are skipped, and the anchor stays where it was.
                    for (var i = Math.Min(anchorIndex, index); i <= Math.Max(anchorIndex, index); i++)
                    {
                        var row = set.RowAt(i);
                        if (row.Kind == ObjectSetRowKind.Object)
                            Selected.Add(row.ObjId);
                    }

                    return;
                }
            }
        }

        if (control)
            Toggle(objId);
        else
            Select(objId);
    }

    /// <summary>
    /// The click handling an object row shares between its views: a click selects (see <see cref="Click"/>),
    /// an open click opens the object, and a context click opens the context menu on the selection. A context
    /// click on an object outside the selection selects it first, so that the menu acts on the one object.
    /// </summary>
    public void HandleClicks(Gui gui, DbSession session, ObjectSet set, Interactable actable, Guid objId)
    {
        if (actable.OnClick())
            Click(gui, set, objId);

        if (actable.OnOpenClick(gui, out var openMode))
            ClientData.Open(objId, new OpenOptions { Mode = openMode });

        if (actable.OnContextClick())
        {
            // A context click inside the selection keeps it, so the menu acts on every selected
            // object.
            if (!Contains(objId))
                Select(objId);
            GuiControls.OpenObjectContextMenu(gui, new CommandContext
            {
                InList = set.TryGetReference(session.ModelCollection, out var listId, out var referenceField)
                    ? new ReferenceList(listId, referenceField)
                    : null,
            }, InVisibleOrder(set));
        }
    }

    /// <summary>
    /// Moves the selection to the adjacent object row, and returns its index, or -1 when there is none in
    /// the direction.
    /// </summary>
    public int Move(ObjectSet set, int direction)
    {
        // The step starts from the anchor, not from the selected objects; an anchor that is not
        // visible gives an index of -1 to NextObjectRow.
        var index = set.NextObjectRow(set.VisibleIndexOf(Anchor), direction);
        if (index >= 0)
            Select(set.RowAt(index).ObjId);
        return index;
    }

    /// <summary>
    /// Moves the anchor of the shift range to the adjacent object row without changing the selection, and
    /// returns its index, or -1 when there is none in the direction.
    /// </summary>
    public int MoveAnchor(ObjectSet set, int direction)
    {
        var index = set.NextObjectRow(set.VisibleIndexOf(Anchor), direction);
        if (index >= 0)
            Anchor = set.RowAt(index).ObjId;
        return index;
    }

    /// <summary>
    /// The selected objects in the order of the set's rows, for commands acting on several objects.
    /// </summary>
    public Guid[] InVisibleOrder(ObjectSet set)
    {
        List<Guid> @out = [];
        // Stops early once every selected id has been found; selected ids that are not visible are
        // left out.
        for (var i = 0; i < set.VisibleCount && @out.Count < Selected.Count; i++)
        {
            var row = set.RowAt(i);
            if (row.Kind == ObjectSetRowKind.Object && Selected.Contains(row.ObjId))
                @out.Add(row.ObjId);
        }

        return [.. @out];
    }
}
