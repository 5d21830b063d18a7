using RalnoNia;
using static Torridor.BaseModel.BaseModelCommands;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// One block of an object list view. Its kind is fixed at construction; the four bodies are created
/// lazily, and only the one for this kind is ever built.
/// </summary>
internal sealed class ObjectViewBlock
{
    private readonly View.KindEnum _kind;
    private readonly ObjectSet _set;
    private DefaultQuery _default;
    private ObjectKanban _kanban;
    private ObjectGallery _gallery;
    private ObjectGrid _grid;
    private ObjectList _list;
    private readonly ObjectFilter _filter = new();
    private readonly ObjectSort _sort = new();
    private readonly ObjectGrouping _grouping = new();
    private readonly KanbanColumns _columns = new();
    private readonly CardSource _cards = new();

    public ObjectViewBlock(DbSession session, ObjectQuery query, View.KindEnum kind)
    {
        _kind = kind;
        // The block works on a clone, so changes to the working query never reach the caller's
        // query.
        var seeded = query.Clone();
        if (kind == View.KindEnum.Kanban)
        {
            var entity = ObjectSet.ListedEntity(session.ModelCollection, seeded);
            // A kanban needs a grouping level for its columns, so one is ensured before the
            // default is captured; otherwise the block would look modified from the first frame.
            KanbanColumns.EnsureLevel(entity, seeded);
        }

        // The default and the working set both start from the same seeded query, so IsModified is
        // false until the user changes something.
        _default = new DefaultQuery(seeded);
        _set = new ObjectSet(seeded);
    }

    public ObjectQuery Query => _set.Query;

    public void Draw(Gui gui, DbSession session, string? title, WidgetDrawContext context)
    {
        // The listed entity is re-read every frame because filter, sort or revert may change the
        // query's source.
        var entity = ObjectSet.ListedEntity(session.ModelCollection, _set.Query);
        using var root = gui.Node()
                            .Width(Size.Expand()).MinHeight(context.AvailableHeight).MaxHeight(Size.Expand())
                            .Padding(10f).Gap(6f).Enter();
        gui.DrawSdBackgroundRect(4f).SolidColor(Colors.Surface);
        var controls = gui.Node()
                          .FlowX().Width(Size.Expand()).ContentAlignY(0.5f).Gap(2f);
        using (controls.Enter())
        {
            using (gui.Node().FlowX().Width(Size.Expand()).MinWidth(0f).ContentAlignY(0.5f).Gap(8f).Enter())
            {
                // The title row clips to its own rect, so a long title cannot paint over the
                // filter and sort controls beside it.
                gui.SetClipRect(gui.CurrentNode.Rect);
                ObjectViewHeader.DrawControlTitle(gui, session, title ?? entity.Label, _set);
                _default.Draw(gui, _set);
            }

            _filter.Draw(gui, session, entity, _set);
            _sort.Draw(gui, session, entity, _set);
            // Kanban uses board columns in place of grouping; the two controls are never drawn
            // together.
            if (_kind == View.KindEnum.Kanban)
            {
                _columns.Draw(gui, session, entity, _set);
            }
            else
            {
                _grouping.Draw(gui, session, entity, _set);
            }

            ObjectViewHeader.DrawNew(gui, session, entity, _set);

            // Kanban and gallery render cards, so their add menu offers the custom-class card editor;
            // grid and list render rows, to which a custom class is irrelevant.
            var hasList = _set.TryGetReference(session.ModelCollection, out var owner, out var field);
            var hasCards = _kind is View.KindEnum.Kanban or View.KindEnum.Gallery;
            // The more button appears only when its menu would have entries: reference-list
            // commands, the card editor, or both.
            if (hasList || hasCards)
            {
                if (GuiControls.IconButton(gui, Icons.ThreeDots, default, 22f))
                {
                    OpenMoreMenu(gui, session, entity, hasList ? new ReferenceList(owner, field) : null, hasCards);
                }
            }

        }

        // The card editor is drawn after the controls row is closed and is anchored to that row's
        // node.
        _cards.DrawEditor(gui, controls);
        using (gui.Node().Width(Size.Expand()).MinHeight(Size.Expand()).MaxHeight(Size.Expand()).Enter())
        {
            DrawBody(gui, session, entity);
        }

        gui.DrawSdBackgroundRect(4f).Stroke(Colors.Border, 1f);
    }

    // The secondary-control more menu; its content derives from the block state at open.
    private void OpenMoreMenu(
        Gui gui,
        DbSession session,
        EntityDefinition entity,
        ReferenceList? list,
        bool hasCards)
    {
        GuiControls.OpenContextMenu(gui, menu =>
        {
            if (list is { } listValue)
            {
                menu.ListCommands(CommandContext.Default, new RootEntity
                {
                    DbSession = session,
                    ObjId = listValue.OwnerId,
                }, listValue.Field);
            }

            if (hasCards)
            {
                _cards.AddEditEntry(menu, session, entity);
            }
        });
    }

    // Shown once the query diverges from the default; Save As Default promotes the current query to the
    // stored one.
    public ObjectQuery? DrawOptions(Gui gui)
    {
        if (!_default.IsModified(_set))
        {
            return null;
        }
        using (GuiControls.EnterLabeledRow(gui, UiText.Filters))
        {
            using (gui.Node().Width(Size.Expand()).Height(28f).ContentAlignY(0.5f).Enter())
            {
                gui.SetTextSize(12f);
                gui.SetTextColor(Colors.TextMuted);
                gui.DrawText(UiText.ChangedSinceDefault);
            }

            if (GuiControls.Link(gui, UiText.Revert, color: Colors.TextMuted, hover: Colors.TextTitle))
            {
                // Revert still lets the row finish this frame; the Save link below is drawn and
                // checked in the same pass.
                _default.Revert(_set);
            }

            if (GuiControls.Link(gui, UiText.SaveAsDefault) == false)
            {
                return null;
            }
        }

        // The new default is built from the current query, so IsModified turns false and this row
        // disappears from the next frame on.
        _default = new DefaultQuery(_set.Query);
        return _set.Query;
    }

    private void DrawBody(Gui gui, DbSession session, EntityDefinition entity)
    {
        if (_kind == View.KindEnum.Kanban)
        {
            _kanban ??= new ObjectKanban();
            _kanban.Draw(gui, session, entity, _set, _cards.View(
                session, entity, ObjectKanban.HiddenField(_set)));
            return;
        }

        if (_kind == View.KindEnum.Gallery)
        {
            _gallery ??= new ObjectGallery();
            // A gallery has no hidden field, so Guid.Empty is passed where a kanban passes its
            // column field.
            _gallery.Draw(gui, session, _set, _cards.View(session, entity, Guid.Empty));
            return;
        }

        if (_kind == View.KindEnum.Grid)
        {
            _grid ??= new ObjectGrid();
            _grid.Draw(gui, session, entity, _set);
            if (_grid.EditContext.HasChanges)
            {
                // The flag is cleared before saving, so each batch of grid edits triggers one save
                // rather than one per frame.
                _grid.EditContext.HasChanges = false;
                ClientData.TrySave();
            }
        }
        else
        {
            _list ??= new ObjectList();
            _list.Draw(gui, session, entity, _set);
        }
    }
}
