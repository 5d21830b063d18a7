/*
 * Lays out a horizontally scrolling board with one column per depth-0 cluster of an object set.
 * Each column is a clipped, vertically scrolling list of cards. When a card is dropped on a column
 * whose value can be written, that cluster's value is applied to the object through a
 * CreationContext and then saved. The drag fields carry state from frame to frame: which object is
 * being dragged, where it is pinned, and which object was just dropped, where and when. This lets
 * a card stay at its release point until the data moves it, and then animate into its new slot.
 */
using System.Numerics;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// One column per cluster of the top grouping level, each containing that
/// cluster's objects as cards, which can be dragged into another column to
/// take on its value.
/// </summary>
internal sealed class ObjectKanban {
    const float ColumnWidth = 264;
    const float CardGap     = 8;

    /// <summary>
    /// Tag that columns check for, which tells card drags apart from other drag-and-drop payloads.
    /// </summary>
    const string DragTag = "torridor-kanban-card";

    /// <summary>
    /// The field of the top grouping level, or <see cref="Guid.Empty"/> while
    /// there is no grouping.
    /// </summary>
    public static Guid HiddenField(ObjectSet set) => set.Query.Groups is [var level, ..] ? level.FieldId : Guid.Empty;

    public readonly ObjectSelection Selection = new();

    /// <summary>
    /// Whether a column is taking a drop this frame, and whether one was in the last frame.
    /// </summary>
    bool _dropValid, _wasDropValid;

    Guid   _dragged;                //The object being dragged, empty while no drag is underway
    Vector2 _grab;                  //The mouse's offset from the dragged card's top left, so it does not jump to the cursor.
    Vector2 _pinned;                //Where that card is pinned while it is animating home.

    Guid  _dropped;                 //The card just dropped, the column it landed in and when.
    int     _droppedOn;
    float   _droppedAt;

    public void Draw(Gui gui, DbSession session, EntityDefinition type, ObjectSet set, CardView card) {
        // Refreshes the set before anything reads Groups and Ids, which every column indexes into.
        set.Update(session);

        var groups = set.Groups;
        if (set.Query.Groups is not [_, ..]) {
            using var _ = gui.Node().Width(Size.Expand()).Padding(20).Enter();
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.GroupToGetColumns);
            return;
        }

        // Keeps the previous frame's result before clearing it. A dragged card is drawn in its
        // source column, which may come before the target column sets _dropValid in this frame, so
        // the card's border reads the previous frame's value.
        _wasDropValid = _dropValid;
        _dropValid    = false;

        // Captured outside the columns, so every card's scope hangs off one handle, keyed by
        // object id. An object then gets the same scope whichever column draws it.
        var cards = gui.CurrentDataScope();
        using (GuiControls.EnterScrollView(gui,
                   gui.Node().Width(Size.Expand()).Height(Size.Expand()), ScrollViewArgs.Horizontal())) {
            using var _ = gui.Node().Name("kanban").Height(Size.Expand()).FlowX().Gap(10).Enter();

            if (gui.DragAndDrop.HasActivePayload<DragPayload>(DragTag)) gui.SetGuiEnabled();

            var board   = gui.CurrentNode;

            // Columns keep their index into set.Groups, which serves as their data scope key and
            // as the group passed to GroupLabel and AddGroup.
            for (int i = 0; i < groups.Length; i++) {
                if (groups[i].Depth == 0) DrawColumn(gui, session, type, set, i, board, cards, card);
            }
        }
    }

    void DrawColumn(
        Gui gui, DbSession session, EntityDefinition type, ObjectSet set, int groupIndex, LayoutNode board,
        DataScopeHandle cards, CardView card
    ) {
        var group = set.Groups[groupIndex];

        //A card's own height; its slot adds the gap below it.
        float cardHeight = ObjectCard.Height(card);

        using (gui.EnterDataScope(groupIndex)) {
            using var _ = gui.Node()
                .Name("kanban-column")
                .Width(ColumnWidth)
                .Height(Size.Expand())
                .Padding(8)
                .Gap(CardGap)
                .Enter();

            var column    = gui.CurrentNode;
            var interactable = column.GetInteractable();

            string label  = set.GroupLabel(session, groupIndex, out bool redacted);

            //A column whose value cannot be set takes no drops and offers no new objects.
            bool canSetValue = !redacted && CanSetValue(set, group);

            gui.DrawSdBackgroundRect(6).SolidColor(Colors.SurfaceSubtle);

            using (gui.Node().Width(Size.Expand()).Height(24).FlowX().Gap(6).ContentAlignY().Enter()) {
                gui.SetWordWrap(WordWrap.WordOrCharacter);
                gui.SetTextSize(12);
                gui.SetTextFont(Fonts.FontSemiBold);
                gui.SetTextColor(Colors.TextHeader);
                if (redacted) NoAccessChip.Draw(gui);
                else          gui.DrawText(label);

                gui.SetTextFont(Fonts.FontRegular);
                gui.SetTextColor(Colors.TextHint);
                gui.DrawText(group.Count.ToString());

                gui.Node().Width(Size.Expand());
                // New objects are offered for concrete, non-link types in a writable column.
                // Without create rights the button stays visible but disabled, and its tooltip
                // says why.
                if (canSetValue && !type.IsAbstract && !type.IsLink) {
                    bool access = Access.CanCreate(session, type.Id);
                    if (GuiControls.IconButton(gui, Icons.Plus,
                            new Tooltip(access ? UiText.New : BaseModelText.MayNotCreateType),
                            18, disabled: !access))
                    {
                        // Starts from the query's own context and adds this cluster's value, so a
                        // new object is created already inside this column.
                        var context = CreationContext.FromObjectQuery(set.Query, session);
                        context.AddGroup(set, groupIndex, session.ModelCollection);
                        ClientData.Run(UiText.NewEntity(type.Label), () => ClientData.PickCreateObject(type, context));
                    }
                }
            }

            var cardList = gui.Node().Width(Size.Expand()).MaxHeight(Size.Expand());
            var cardsView = GuiControls.EnterScrollView(gui, cardList);
            try {
                //Room for the scroll bar once the cards overflow.
                var cardsScroll = cardsView.ScrollView;
                if (cardsScroll.IsContentOverflowing()) cardList.PaddingRight(10);

                // Visits only the rows in view. A cluster's objects sit together in set.Ids
                // starting at group.Start, so with Start 12, row 3 reads Ids[15].
                foreach (var (i, node) in gui.GetClippedListIterator(group.Count)) {
                    using var b = node.Width(Size.Expand()).Height(cardHeight + CardGap).PaddingBottom(CardGap).Enter();
                    DrawCard(gui, session, set, set.Ids[group.Start + i], groupIndex,
                        !redacted, board, cards, card);
                }
            } finally { cardsView.Dispose(); }

            // A column takes the drop while a card payload is active and the pointer is over the
            // column or any of its child buttons. A column that cannot be written never shows the
            // outline.
            if (canSetValue && gui.DragAndDrop.HasActivePayload<DragPayload>(DragTag) &&
                (interactable.OnHover() || interactable.OnChildAny(Interactions.Button))) {

                _dropValid = true;
                gui.DrawSdRect(column.Rect, 6).Stroke(Colors.Focus, 2);

                DragPayload drag = default;
                // The dropped id is peeked first, and the drop is handled only if the payload is
                // also accepted.
                if (gui.DragAndDrop.PeekPayloadData<DragPayload>(DragTag, ref drag) &&
                    gui.DragAndDrop.AcceptPayload<DragPayload>(DragTag)) {

                    _dropped   = drag.ObjId;
                    _droppedOn = groupIndex;
                    _droppedAt = gui.Time.Elapsed;

                    // A fresh context holding only this cluster's value is applied to the existing
                    // object, which moves it into this column once saved.
                    var context = new CreationContext();
                    context.AddGroup(set, groupIndex, session.ModelCollection);
                    context.Apply(session, drag.ObjId);
                    ClientData.TrySave();
                }
            }
        }
    }

    void DrawCard(
        Gui gui, DbSession session, ObjectSet set, Guid objId, int groupIndex, bool draggable,
        LayoutNode board, DataScopeHandle cards, CardView card
    ) {
        using (gui.EnterDataScope(cards, objId.GetHashCode())) {
            using var _ = gui.Node(Size.Expand()).Name("kanban-card").Enter();

            var interactable = gui.CurrentNode.GetInteractable();
            Vector2? pinTo = null;

            // If no column recorded the drop on release, the card records it against its own
            // column. That pins the card for this one frame, after which it animates back into its
            // slot.
            if (interactable.OnDragEnd()) {
                gui.DragAndDrop.DropPayload<DragPayload>();
                _dragged = Guid.Empty;
                if (_dropped != objId) { _dropped = objId; _droppedOn = groupIndex; _droppedAt = gui.Time.Elapsed; }
            }

            // Cards in redacted columns are passed draggable as false, so they cannot be picked
            // up.
            if (draggable && interactable.IsDragging() && interactable.OnDrag()) {
                // On the first dragged frame of a new object, the grab offset is stored and any
                // earlier drop is cleared. Every later frame moves the pin point with the mouse.
                if (_dragged != objId) {
                    _dragged = objId;
                    _dropped = Guid.Empty;
                    _grab    = gui.Input.MousePosition - gui.CurrentNode.Rect.Position;
                }
                _pinned = gui.Input.MousePosition - _grab;

                gui.SetCursor(PgCursor.Hand);

                var payload = new DragPayload { ObjId = objId };
                gui.DragAndDrop.SetPayload(DragTag, ref payload);
                gui.DrawSdBackgroundRect(6).SolidColor(Colors.SurfaceHover);
                pinTo = _pinned;
            } else if (_dropped == objId &&
                       (groupIndex != _droppedOn || gui.Time.Elapsed == _droppedAt) &&
                       gui.Time.Elapsed < _droppedAt + 2) {

                // Holds a dropped card at its release point for up to two seconds. This applies
                // while it is still drawn in a column other than the one it was dropped on, or in
                // the drop frame itself. The requested frame makes sure the pin is released when
                // the two seconds run out, even if there is no input.
                gui.Drawing.RequestFrameIn(_droppedAt + 2 - gui.Time.Elapsed);
                pinTo = _pinned;
            }

            // With pinTo null, the card animates toward its layout slot relative to the board,
            // which is what slides it into a new column.
            gui.AnimateNode(gui.CurrentNode, true, 22, relativeTo: board, pinTo);
            bool pinned = pinTo.HasValue;

            var cardTag = gui.DrawSdBackgroundRect(6).SolidColor(Colors.Surface);
            if (pinned) cardTag.OuterShadow(PgColor.TransparentBlack.WithAlpha(0.12f), new Vector2(0, 6), 12, 0);

            if (!pinned) Selection.HandleClicks(gui, session, set, interactable, objId);
            ObjectCard.Draw(gui, session, objId, card);

            var border = gui.DrawSdBackgroundRect(6);
            // A lifted card's border takes the focus colour when a column accepted the drag in the
            // previous frame.
            if (pinned)                   border.Stroke(_wasDropValid ? Colors.Focus : Colors.Border);
            else if (Selection.Contains(objId)) border.Stroke(Colors.Focus, 2);
            else                                border.Stroke(Colors.Border);
        }
    }

    /// <summary>
    /// Value clusters can always be written. A bucket cluster can be written when its bucket in the
    /// top result grouping lists at least one value, and any other kind cannot.
    /// </summary>
    static bool CanSetValue(ObjectSet set, ObjectQueryGroup group) =>
        group.Kind == ObjectQueryGroupKind.Value ||
        group.Kind == ObjectQueryGroupKind.Bucket &&
            set.ResultQuery.Groups[0].Buckets[group.Index].Values is [_, ..];

    struct DragPayload { public Guid ObjId; }
}
