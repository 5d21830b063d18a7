using System;
using System.Collections.Generic;
using System.Numerics;
using System.Linq;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Host;

namespace Torridor.Ui.ObjectViews;

// Drag-and-drop reparenting and reordering for a tree set. Dropping onto an
// object nests the dragged one as a child (under the reference connecting
// their types), and dropping on the empty background makes it a root again.
// Unparenting removes the dragged object's connections along every reference
// of the tree. Drops that would make an object its own ancestor are refused.
internal sealed class ObjectTreeEditor
{
    // The kind of drop onto a row: in front of it, inside it, or behind it.
    private enum DropKind { Before, Into, After }

    // A move outcome reported to a foreign drag source. Parent is the resolved
    // owner object of the drop, Anchor a sibling to insert adjacent to (or
    // Guid.Empty for appending), Before whether the insertion lands before the
    // anchor. An Into drop onto a row is anchorless and encoded as appending.
    public readonly record struct ForeignTarget(Guid Parent, Guid Anchor, bool Before);

    // The drag payload tag shared by every tree row source and drop target.
    private const string DragTag = "torridor-tree-row";

    // The cursor shown while a row is being dragged.
    private const PgCursor DragCursor = (PgCursor)7;

    // Per-frame drop-validity flag for the drag ghost: the drag renders last,
    // so it reports the validity discovered while handling rows and the
    // background.
    private bool _dropValid;

    // Set while the pointer is over a row this frame, so the empty background
    // behind the rows neither shows its own feedback nor takes the drop.
    private bool _overRow;

    // Cache of the most recent parent/child reference lookup, which otherwise
    // re-reads every parent link on every row-layout pass.
    private Guid _checkedParent, _checkedChild;
    private ReferenceField? _checkedReference;

    // The position field of the active tree level for an ordered set, or
    // Guid.Empty for an unordered set. Its values order the siblings.
    public Guid PositionField;

    // Whether a row may take dragged content as a child.
    public Func<Guid, bool>? CanDropInto;

    // Whether the dragged content may be placed under the given parent.
    public Func<Guid, Guid, bool>? CanPlace;

    // Whether a foreign drag source is currently carrying content.
    public Func<Gui, bool>? ForeignActive;

    // Accepts a foreign drop at a resolved target, returning whether the move
    // succeeded.
    public Func<Gui, ForeignTarget, bool>? AcceptForeign;

    public Action Save = ClientData.TrySave;

    // Whether a tree row or a foreign source is currently being dragged, so the
    // empty-background drop zone renders even before any of this set's rows
    // exist (an empty set).
    public bool TakesActivePayload(Gui gui)
    {
        // Either payload kind keeps the background drop zone alive.
        return gui.DragAndDrop.HasActivePayload<DragPayload>(DragTag) || ForeignActive?.Invoke(gui) == true;
    }

    private struct DragPayload
    {
        public Guid ObjId;
    }

    // Begins and carries drags of tree rows (every row can be dragged, whether
    // or not it currently has a parent) and reparents on drop. Rows only accept
    // drops while something is being dragged.
    public void HandleRow(Gui gui, DbSession session, ObjectSet set, Interactable actable, PgRect rect, Guid objId, bool hovered)
    {
        DragPayload payload = default;

        if (actable.IsDragging())
        {
            // The payload is refreshed on every frame of the drag, so it always names the row
            // being dragged.
            gui.DragAndDrop.SetPayload(DragTag, new DragPayload { ObjId = objId });
        }

        if (actable.OnDragEnd(MouseButtons.Primary))
        {
            gui.DragAndDrop.DropPayload<DragPayload>();
        }

        // Rows react only while hovered and while carrying this editor's payload; foreign drags
        // are ignored here.
        if (!hovered || !gui.DragAndDrop.PeekPayloadData(DragTag, ref payload))
        {
            return;
        }

        _overRow = true;

        ReferenceField? reference = ReferenceFor(session, set.Tree, objId, payload.ObjId);

        if (reference is null)
        {
            return;
        }

        _dropValid = true;
        gui.DrawSdRect(rect, 3f).Stroke(Colors.Focus, 2.0f);

        if (gui.DragAndDrop.AcceptPayload<DragPayload>(DragTag))
        {
            Unparent(session, set.Tree, payload.ObjId);
            // The old links are removed before linking, so the object ends up with exactly one
            // parent in the tree.
            session.LinkAso(objId, reference.Id, payload.ObjId, reference.OtherId);
            set.SetObjectExpanded(objId, true);
            ClientData.TrySave();
        }
    }

    // A tree row of an ordered set that may be dragged and additionally dropped
    // in front of or behind its siblings, as well as onto it. When any position
    // of the target level is missing or unordered, its positions are evenly
    // reassigned first, preserving the previous order.
    public void HandleOrderedRow(Gui gui, DbSession session, ObjectSet set, Interactable actable, PgRect rect, in ObjectSetRow row, bool hovered, float indent, float childIndent)
    {
        DragPayload payload = default;
        Guid objId = row.ObjId;

        if (actable.IsDragging())
        {
            gui.DragAndDrop.SetPayload(DragTag, new DragPayload { ObjId = objId });
        }

        if (actable.OnDragEnd(MouseButtons.Primary))
        {
            gui.DragAndDrop.DropPayload<DragPayload>();
        }

        if (!hovered)
        {
            return;
        }

        bool internalDrag = gui.DragAndDrop.PeekPayloadData(DragTag, ref payload);

        if (!internalDrag && ForeignActive?.Invoke(gui) != true)
        {
            return;
        }

        _overRow = true;

        TreeDefinition tree = set.Tree;
        Guid draggedId = payload.ObjId;

        // The top and bottom quarters of a row that takes children are
        // position drops and its middle drops into it; other rows split in
        // halves. A drop behind an expanded row with children lands in front
        // of its first child instead.
        float hoverRatio = (gui.Input.MousePosition.Y - rect.Y) / rect.Height;
        ReferenceField? intoReference = CanDropInto?.Invoke(objId) == false ? null
            : internalDrag ? ReferenceFor(session, tree, objId, draggedId) : ChildReference(session, tree, objId);
        DropKind kind = intoReference is null ? (hoverRatio < 0.5f ? DropKind.Before : DropKind.After)
            : hoverRatio < 0.25f ? DropKind.Before : hoverRatio > 0.75f ? DropKind.After : DropKind.Into;
        // Behind an expanded row with children, the drop becomes a Before drop on its first child,
        // under the row. For this reason it counts as an into-drop for choosing the parent.
        Guid firstChild = kind == DropKind.After && row.Expanded && intoReference is not null
            ? set.ChildrenOf(objId) is { Length: > 0 } children ? children[0] : Guid.Empty : Guid.Empty;
        bool into = kind == DropKind.Into || firstChild != Guid.Empty;
        // A row without a parent uses the set's root owner. That owner is Guid.Empty unless the
        // set has a single association source.
        Guid parentId = into ? objId : row.ParentObjId != Guid.Empty ? row.ParentObjId : RootOwner(set);

        // When the content may not be placed beside the row but the row
        // itself takes it, the drop goes into the row instead.
        if (!into && intoReference is not null && CanPlace?.Invoke(parentId, draggedId) == false)
        {
            kind = DropKind.Into;
            firstChild = Guid.Empty;
            into = true;
            parentId = objId;
        }

        if (CanPlace?.Invoke(parentId, draggedId) == false)
        {
            return;
        }

        // A position drop beside the dragged row itself, or under no parent, finds no reference
        // and is refused. Foreign content has no dragged id and is matched only by the parent's
        // child reference.
        ReferenceField? reference = into ? intoReference : parentId != Guid.Empty && draggedId != objId ? internalDrag
            ? FindReference(session, tree, parentId, draggedId) : ChildReference(session, tree, parentId) : null;

        if (reference is null || !SiblingsLoaded(session, parentId, reference))
        {
            return;
        }

        _dropValid = true;

        if (kind == DropKind.Into)
        {
            gui.DrawSdRect(rect, 3f).Stroke(Colors.Focus, 2.0f);
        }
        else
        {
            // A line drawn in front of a first child is indented one extra level to show it lands
            // inside the row.
            float x = rect.X + indent + (firstChild != Guid.Empty ? childIndent : 0.0f);
            Drawing.DrawRect(gui, x, kind == DropKind.Before ? rect.Top - 1.0f : rect.Bottom - 1.0f,
                rect.Right - x, 2.0f, Colors.Focus);
        }

        Guid anchorSibling = kind == DropKind.Into ? Guid.Empty : firstChild != Guid.Empty ? firstChild : objId;
        bool before = firstChild != Guid.Empty || kind == DropKind.Before;

        if (!internalDrag)
        {
            // The row is expanded only when the foreign source accepted the move and the drop went
            // into it.
            if (AcceptForeign?.Invoke(gui, new ForeignTarget(parentId, anchorSibling, before)) == true && into)
            {
                set.SetObjectExpanded(objId, true);
            }

            return;
        }

        if (!gui.DragAndDrop.AcceptPayload<DragPayload>(DragTag))
        {
            return;
        }

        Move(session, tree, parentId, reference, draggedId, anchorSibling, before);

        if (kind == DropKind.Into)
        {
            set.SetObjectExpanded(objId, true);
        }

        Save();
    }

    // The background behind the rows doubles as the drop zone for a drag that
    // ended outside any row: dropping there makes the dragged object a root
    // again, or for an ordered set appends it to the set's top level.
    public void HandleBackground(Gui gui, DbSession session, ObjectSet set, PgRect rect, bool hovered)
    {
        DragPayload payload = default;
        // The flag is consumed and reset here each frame, so rows must be handled before the
        // background within a frame.
        bool overRow = _overRow;
        _overRow = false;

        if (overRow || !hovered)
        {
            return;
        }

        // Foreign source content can be added to the top level of an ordered
        // set when dropped on the background.
        bool canTake = gui.DragAndDrop.PeekPayloadData(DragTag, ref payload);

        if (!canTake && PositionField != Guid.Empty)
        {
            if (ForeignActive?.Invoke(gui) != true)
            {
                return;
            }

            Guid rootOwner = RootOwner(set);

            // Foreign content has no object id yet, so CanPlace is asked with Guid.Empty as the
            // dragged id.
            if (rootOwner == Guid.Empty || CanPlace?.Invoke(rootOwner, Guid.Empty) == false)
            {
                return;
            }

            ReferenceField? foreignChildReference = ChildReference(session, set.Tree, rootOwner);

            if (foreignChildReference is null || !SiblingsLoaded(session, rootOwner, foreignChildReference))
            {
                return;
            }

            _dropValid = true;
            gui.DrawSdRect(rect, 4f).Stroke(Colors.Focus, 2.0f);
            AcceptForeign?.Invoke(gui, new ForeignTarget(rootOwner, Guid.Empty, false));

            return;
        }

        if (!canTake)
        {
            return;
        }

        if (PositionField != Guid.Empty)
        {
            Guid rootOwner = RootOwner(set);

            if (rootOwner == Guid.Empty || CanPlace?.Invoke(rootOwner, payload.ObjId) == false)
            {
                return;
            }

            ReferenceField? backgroundReference = FindReference(session, set.Tree, rootOwner, payload.ObjId);

            if (backgroundReference is null || !SiblingsLoaded(session, rootOwner, backgroundReference))
            {
                return;
            }

            _dropValid = true;
            gui.DrawSdRect(rect, 4f).Stroke(Colors.Focus, 2.0f);

            if (gui.DragAndDrop.AcceptPayload<DragPayload>(DragTag))
            {
                Move(session, set.Tree, rootOwner, backgroundReference, payload.ObjId, Guid.Empty, before: false);
                Save();
            }

            return;
        }

        Root? root = RootReference(session, set, payload.ObjId);

        if (root is not { } resolved)
        {
            return;
        }

        _dropValid = true;
        gui.DrawSdRect(rect, 4f).Stroke(Colors.Focus, 2.0f);

        if (gui.DragAndDrop.AcceptPayload<DragPayload>(DragTag))
        {
            Unparent(session, set.Tree, payload.ObjId);

            if (resolved.Reference is not null)
            {
                session.LinkAso(resolved.OwnerId, resolved.Reference.Id, payload.ObjId, resolved.Reference.OtherId);
            }

            ClientData.TrySave();
        }
    }

    // Draws the name of the dragged object beside the pointer, outlined in the
    // focus color while it is over a valid drop target.
    public void DrawGhost(Gui gui, DbSession session)
    {
        // The validity flag is read and reset here, so the ghost must be drawn after rows and
        // background have reported for the frame.
        bool valid = _dropValid;
        _dropValid = false;
        DragPayload payload = default;

        if (!gui.DragAndDrop.PeekPayloadData(DragTag, ref payload))
        {
            // Clearing the child key when no drag is active means the next drag's first lookup
            // misses the cache. Otherwise it could reuse a result computed before links changed.
            _checkedChild = Guid.Empty;
            return;
        }

        gui.SetCursor(DragCursor);

        using (gui.EnterStateScope(gui.State.BaseState))
        {
            int zIndex = 1000;
            gui.SetZIndex(ref zIndex);

            using (gui.Node(Size.Fit, 30f).PositionRelativeToRoot().SelfOffset(gui.Input.MousePosition + new Vector2(12f, 12f))
                .FlowX().PaddingX(10f).ContentAlignY(0.5f).Enter())
            {
                gui.DrawSdBackgroundRect(4f).SolidColor(Colors.Surface).Stroke(valid ? Colors.Focus : Colors.Border, 1f);
                RootEntity? dragged = session.GetObjFromGuid<RootEntity>(payload.ObjId);
                gui.DrawText(dragged?.DisplayName ?? "");
            }
        }
    }

    private ReferenceField? ReferenceFor(DbSession session, TreeDefinition tree, Guid parent, Guid child)
    {
        // The cache is keyed on the parent and child pair only, not on the tree. A repeated lookup
        // for the same pair reuses the result while the pointer rests on one row.
        if (parent == _checkedParent && child == _checkedChild)
        {
            return _checkedReference;
        }

        _checkedParent = parent;
        _checkedChild = child;
        _checkedReference = FindReference(session, tree, parent, child);

        return _checkedReference;
    }

    private static ReferenceField? FindReference(DbSession session, TreeDefinition tree, Guid parent, Guid child)
    {
        // An object cannot become its own child. The ancestor check runs with the roles swapped:
        // it asks whether the dragged child already sits above the target parent, which would
        // close a cycle.
        if (parent == child || IsAncestorOf(session, tree, child, parent))
        {
            return null;
        }

        return ConnectingReference(session, tree, parent, child);
    }

    // The tree reference through which the given object can hold children.
    public static ReferenceField? ChildReference(DbSession session, TreeDefinition tree, Guid objId)
    {
        if (!session.ModelCollection.TryGetById(session.GetTypId(objId), out EntityDefinition? child))
        {
            return null;
        }

        foreach (ReferenceField reference in tree.References)
        {
            if (child.IsSubtypeOf(reference.OwningEntity))
            {
                return reference;
            }
        }

        return null;
    }

    // The tree reference that can link the parent's type to the child's type.
    public static ReferenceField? ConnectingReference(DbSession session, TreeDefinition tree, Guid parent, Guid child)
    {
        ModelCollection models = session.ModelCollection;

        if (!models.TryGetById(session.GetTypId(parent), out EntityDefinition? parentType)
            || !models.TryGetById(session.GetTypId(child), out EntityDefinition? childType))
        {
            return null;
        }

        foreach (ReferenceField reference in tree.References)
        {
            if (parentType.IsSubtypeOf(reference.OwningEntity) && childType.IsSubtypeOf(reference.OtherEntity))
            {
                return reference;
            }
        }

        return null;
    }

    // Walks up the tree from objId along reference links to see whether
    // ancestor is reached, which would mean dropping there creates a cycle.
    private static bool IsAncestorOf(DbSession session, TreeDefinition tree, Guid ancestor, Guid objId)
    {
        using ArenaScope scope = session.Arena.Scope();
        // The walk remembers every object it has visited, so a cycle already present in the data
        // ends the loop with false instead of running forever.
        HashSet<Guid> seen = [ objId ];

        while (true)
        {
            Guid parent = Guid.Empty;

            // When the object has parents through several references, the parent found through the
            // last such reference in tree.References is the one followed. Only the first value of
            // each reference is used.
            foreach (ReferenceField reference in tree.References)
            {
                ReadOnlySpan<Guid> parents = session.GetAsoValues(objId, reference.OtherId, scope.Arena);

                if (parents.Length > 0)
                {
                    parent = parents[0];
                }
            }

            if (parent == Guid.Empty)
            {
                return false;
            }

            if (parent == ancestor)
            {
                return true;
            }

            if (!seen.Add(parent))
            {
                return false;
            }

            objId = parent;
        }
    }

    // Where a background drop attaches the dragged object: under the owner of
    // the set's single association source, or nowhere when it becomes a plain
    // root of the tree.
    private readonly record struct Root(Guid OwnerId, ReferenceField? Reference);

    private static Root? RootReference(DbSession session, ObjectSet set, Guid child)
    {
        ModelCollection models = session.ModelCollection;

        // An object already shown at this level of the set gets no background drop. Neither does
        // one whose type is unknown.
        if (set.Ids.Contains(child) || !models.TryGetById(session.GetTypId(child), out EntityDefinition? childType))
        {
            return null;
        }

        // Only a set fed by exactly one association source has an owner to attach to. The dragged
        // type must fit that reference's other end.
        if (set.ResultQuery.Sources is [ AssocSource source ])
        {
            return models.TryGetById(source.FieldId, out ReferenceField? field) && childType.IsSubtypeOf(field.OtherEntity)
                ? new Root(source.OwnerId, field) : null;
        }

        // Otherwise the object becomes a plain root, allowed only for subtypes of the tree's root
        // entity.
        return childType.IsSubtypeOf(set.Tree.RootEntity) ? new Root(Guid.Empty, null) : null;
    }

    public static Guid RootOwner(ObjectSet set)
    {
        return set.ResultQuery?.Sources is [ AssocSource { OwnerId: var ownerId } ] ? ownerId : Guid.Empty;
    }

    // Reads a level's children in position order, falling back to reference
    // order among equal positions.
    private Guid[] Siblings(DbSession session, Guid parent, ReferenceField reference)
    {
        using ArenaScope scope = session.Arena.Scope();

        // The span is copied to an array while the arena scope is still open. Siblings are sorted
        // by ordinal key, and ties keep the order of the reference values.
        return session.GetAsoValues(parent, reference.Id, scope.Arena)
            .ToArray()
            .Select((id, index) => (Id: id, Index: index, Position: BuiltInValueAccessors.GetStringFldValue(session, id, PositionField)))
            .OrderBy(x => x.Position, StringComparer.Ordinal)
            .ThenBy(x => x.Index)
            .Select(x => x.Id)
            .ToArray();
    }

    // Repositions the child right before (or, when before is false, right
    // after) the anchor sibling within its sibling level, reassigning
    // positions evenly first when they are missing or not ascending. Dropping
    // on a level that does not yet contain the child connects it with the
    // level before inserting it.
    public void Move(DbSession session, TreeDefinition tree, Guid parent, ReferenceField reference, Guid child, Guid anchor, bool before)
    {
        // The child is removed from its own level first, so its current position never counts as a
        // neighbour of the insertion point.
        List<Guid> siblings = Siblings(session, parent, reference).Where(id => id != child).ToList();
        string[] keys = siblings.Select(id => BuiltInValueAccessors.GetStringFldValue(session, id, PositionField)).ToArray();

        // Positions are reassigned when any key is missing or the keys are out of order; for
        // example ["b", "a"] or ["a", "a"] are both reset to a fresh sequence. Only the remaining
        // siblings are rewritten, in their current order.
        if (keys.Any(string.IsNullOrEmpty) || !IsAscending(keys))
        {
            keys = TreePositions.Sequence(siblings.Count);

            for (int i = 0; i < siblings.Count; ++i)
            {
                SetPosition(session, siblings[i], keys[i]);
            }
        }

        // An anchor that is not in the level, including Guid.Empty, appends. For example, with
        // siblings [A, B, C], anchor B and before false: index 1, insertAt 2, and the new key
        // falls between keys[1] and keys[2].
        int index = siblings.IndexOf(anchor);
        int insertAt = index < 0 ? siblings.Count : index + (before ? 0 : 1);
        // A null bound means an open end: insertAt 0 has no lower key, and insertAt == keys.Length
        // has no upper key.
        string position = TreePositions.Between(insertAt > 0 ? keys[insertAt - 1] : null, insertAt < keys.Length ? keys[insertAt] : null);

        using (var scope = session.Arena.Scope())
        {
            // The object is relinked only when it is not already under this parent. A reorder
            // within the same level therefore keeps all its links and only changes its position.
            if (!session.GetAsoValues(child, reference.OtherId, scope.Arena).ToArray().Contains(parent))
            {
                Unparent(session, tree, child);
                session.LinkAso(parent, reference.Id, child, reference.OtherId);
            }
        }

        // The position is written last, after any relinking, so it is always stored on an object
        // that is already in the target level.
        SetPosition(session, child, position);
    }

    private static bool SiblingsLoaded(DbSession session, Guid parent, ReferenceField reference)
    {
        using ArenaScope scope = session.Arena.Scope();
        bool complete = true;

        foreach (Guid sibling in session.GetAsoValues(parent, reference.Id, scope.Arena))
        {
            // A single sibling that is not present makes the level incomplete. The drop is then
            // refused, so new positions are never computed from a partial level.
            if (session.LookupObj<RootEntity>(sibling).Presence == ObjPresence.NotPresent)
            {
                complete = false;
            }
        }

        return complete;
    }

    private static bool IsAscending(string[] keys)
    {
        for (int i = 1; i < keys.Length; ++i)
        {
            // Equal neighbouring keys count as not ascending, since no key could be placed between
            // them.
            if (string.CompareOrdinal(keys[i - 1], keys[i]) >= 0)
            {
                return false;
            }
        }

        return true;
    }

    private void SetPosition(DbSession session, Guid objId, string position)
    {
        // Positions are stored as UTF-16 bytes of the key string.
        session.SetFldValue(objId, PositionField, System.Text.Encoding.Unicode.GetBytes(position));
    }

    private static void Unparent(DbSession session, TreeDefinition tree, Guid child)
    {
        using ArenaScope scope = session.Arena.Scope();

        foreach (ReferenceField reference in tree.References)
        {
            // The parents are copied first because unlinking changes the association being
            // enumerated.
            foreach (Guid parent in session.GetAsoValues(child, reference.OtherId, scope.Arena).ToArray())
            {
                session.UnlinkAso(parent, reference.Id, child, reference.OtherId);
            }
        }
    }
}
