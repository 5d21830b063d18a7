/*
 * Draws a table of the objects in an ObjectSet, with a header row of field columns, a selection
 * slot, tree chevrons, pinned command shortcuts and, when picking one, a mark on the current
 * object. Draw runs every frame in a fixed order: it loads columns for the type, takes in column
 * changes that other lists wrote to the shared per-type setting, updates the set, handles keys and
 * activation, draws the header, and then draws only the rows inside the scroll viewport. Column
 * order and weights are saved through Store into a setting keyed by type id, and _applied holds
 * the last state read or written so the list does not reload its own writes. The header records
 * each cell's width and rect while it draws, and the reorder drag and the resize handles read them
 * later in the same frame. Mode decides what clicks, Enter, Space and checkboxes do across all of
 * these steps.
 */
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// State for one ObjectList control: ordered columns with weights, persisted per type. Column actions live in the
/// header context menu (right-click a header); reordering and resizing are drags in the header itself.
/// </summary>
internal sealed class ObjectList
{
    /// <summary>
    /// Horizontal padding on both sides of every header and body cell, and to the right of the pin
    /// column, so header text and cell text line up.
    /// </summary>
    private const float CellPaddingX = 12;
    /// <summary>
    /// Flex weight given to Size.Expand for a new column; after a resize starts, weights become
    /// pixel widths instead.
    /// </summary>
    private const float DefaultColumnWeight = 110;
    /// <summary>
    /// Weight for the first column, whether it is the default name column or the first one added to
    /// an empty list.
    /// </summary>
    private const float DefaultFirstColumnWeight = 220;
    /// <summary>
    /// Lower limit for each column during a resize, applied to every column when the drag starts
    /// and to both neighbours while it runs.
    /// </summary>
    private const float MinColumnWidth = 40;
    /// <summary>
    /// Width of the slot before the field columns, kept the same in header and rows; the tree guide
    /// lines are also placed from it.
    /// </summary>
    private const float SelectionColumnWidth = 34;
    /// <summary>
    /// Slot reserved in header and rows only in PickOne mode, so the check mark for Current does
    /// not shift the columns.
    /// </summary>
    private const float CurrentMarkWidth = 28;
    /// <summary>
    /// Fixed row height, also used to turn a row index into a scroll target: row 5 starts 150
    /// pixels below the top of the list container.
    /// </summary>
    private const float RowHeight = 30;
    /// <summary>
    /// Used three ways: left padding per tree depth level, width of the chevron slot, and spacing
    /// between tree guide lines.
    /// </summary>
    private const float IndentWidth = 16;

    /// <summary>
    /// Display order of the columns. Weight changes read an entry, set Weight and store it back at
    /// the same index.
    /// </summary>
    public readonly List<ObjectListColumn> Columns = new();
    /// <summary>
    /// Selected ids plus an Anchor; in PickMany the anchor is the keyboard cursor and highlighted
    /// row, while Selected holds the picked ids.
    /// </summary>
    public readonly ObjectSelection Selection = new();
    /// <summary>
    /// Decides what Enter, Space and clicks do, whether checkboxes and select-all appear, and
    /// whether pins and tree editing are active.
    /// </summary>
    public ObjectListMode Mode;
    /// <summary>
    /// Object that gets the check mark in PickOne mode.
    /// </summary>
    public Guid Current;

    /// <summary>
    /// Edits the first cell of one row and reports when focus should go back to the list.
    /// </summary>
    private readonly InlineEditor _inlineEditor = new();
    private readonly ObjectTreeEditor _treeEditor = new();
    /// <summary>
    /// One entry per column in Columns order, 0 for a column whose field no longer resolves; the
    /// resize drag converts weights from these.
    /// </summary>
    private readonly List<float> _headerCellWidths = new();

    /// <summary>
    /// Cell indices and nodes recorded while drawing the header, which is the only place cell extents are known.
    /// </summary>
    private readonly List<(int Index, LayoutNode Node)> _headerCells = [];

    /// <summary>
    /// Shared by all instances, so every list of one type uses the same key object.
    /// </summary>
    private static readonly Dictionary<Guid, SettingKey<ObjectListState>> StateKeys = [];

    /// <summary>
    /// Query key the first row was auto-highlighted for, so the highlight happens once per query
    /// and not every frame.
    /// </summary>
    private string? _highlightedFor;
    /// <summary>
    /// Turned on by the select-all or row checkboxes so checkboxes stay visible; turned off by
    /// keyboard moves and Select.
    /// </summary>
    private bool _checkboxSelection;
    /// <summary>
    /// Guid.Empty until the first Draw, so the first call loads columns for any type with a
    /// non-empty id.
    /// </summary>
    private Guid _columnsFor = Guid.Empty;
    /// <summary>
    /// Set by EnsureColumns before SyncFromSettings, Restore or Store first read it.
    /// </summary>
    private SettingKey<ObjectListState> _stateKey = null!;
    /// <summary>
    /// Header drag state; Dragged holds the field id of the column being dragged.
    /// </summary>
    private DragReorder<Guid> _reorder;
    /// <summary>
    /// Last state applied or stored, compared by reference in SyncFromSettings.
    /// </summary>
    private ObjectListState? _applied;
    /// <summary>
    /// Only grown, never shrunk, so entries past Columns.Count are unused; an unresolved field
    /// keeps a default rect.
    /// </summary>
    private PgRect[] _headerCellRects = [];
    /// <summary>
    /// Left and right weights at the start of a resize; each frame's accumulated drag is applied
    /// against these and not against the current weights.
    /// </summary>
    private float _resizeLeftStart;
    private float _resizeRightStart;

    /// <summary>
    /// Lays out the list. Return value signals activation, which a dialog turns into its close: Enter on a selected
    /// row, or clicking a row when picking one.
    /// </summary>
    public bool Draw(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, Torridor.Data.Model.EntityDefinition type,
        ObjectSet set, int moveSelection = 0, bool activate = false)
    {
        // EnsureColumns must come first because it sets _stateKey, which SyncFromSettings reads;
        // after a type change, Restore has already set _applied, so the sync that follows skips
        // that state.
        EnsureColumns(type);
        SyncFromSettings(type);
        // The set is updated before its ids, rows and loading state are read below.
        set.Update(session);
        var rowIds = set.Ids;
        var scrollCenterRow = -1;
        var done = false;
        // Pick modes highlight the first object once per query, but only after loading ends so the
        // highlight does not land on a partial result; Browse never selects anything by itself.
        if (Mode != ObjectListMode.Browse && !set.IsLoading && set.QueryKey != _highlightedFor)
        {
            _highlightedFor = set.QueryKey;
            HighlightFirst(set);
        }

        // A caller-driven move (for example arrow keys handled by a dialog) returns the new row
        // index used below to scroll, or -1.
        if (moveSelection != 0)
        {
            scrollCenterRow = MoveSelection(set, moveSelection);
        }

        var listWidget = gui.Node().Name("object-list").Width(Size.Expand());
        // Tree lists take the full available height, while flat lists grow with their rows up to
        // the available space.
        if (set.IsTree)
        {
            listWidget.Height(Size.Expand());
        }
        else
        {
            listWidget.MaxHeight(Size.Expand());
        }

        using (listWidget.Enter())
        {
            // Turns the GUI on inside the list while the tree editor reports that it takes the
            // active drag payload.
            if (set.IsTree && _treeEditor.TakesActivePayload(gui))
            {
                gui.SetGuiEnabled();
            }

            var listRect = gui.CurrentNode.Rect;
            // The list node holds keyboard focus; when any child gains focus inside an active
            // navigation scope, focus moves back to the list so arrow keys keep working after a
            // click on a row.
            var listActable = gui.CurrentNode.GetInteractable().MakeFocusable(default, FocusReason.Mouse);
            var childFocusChanged = listActable.OnChildAny(Interactions.GotFocus);
            if (childFocusChanged && gui.State.CurrentFocusNavigationScope.IsActive())
            {
                listActable.RequestFocus(FocusReason.Mouse);
            }

            // After an inline edit ends, focus returns to the list.
            if (_inlineEditor.TakeReturnFocus())
            {
                listActable.RequestFocus(FocusReason.Mouse);
            }

            var listHasFocus = listActable.HasFocus();
            // In pick modes Enter activates. In Browse, Enter reaches HandleKeyboard instead,
            // where it expands or collapses. Keyboard navigation runs only when neither activation
            // key fired this frame.
            if (listHasFocus && Mode != ObjectListMode.Browse && listActable.OnKeyDown(Key.Enter))
            {
                activate = true;
            }
            else if (listHasFocus && Mode == ObjectListMode.PickMany && listActable.OnKeyDown(Key.Space))
            {
                activate = true;
            }
            else if (listHasFocus)
            {
                // Math.Max keeps whichever scroll target is set, since both sides use -1 for none.
                scrollCenterRow = Math.Max(scrollCenterRow, HandleKeyboard(gui, session, set, listActable));
            }

            // In PickMany, activating with Control held finishes the pick; otherwise it toggles
            // the anchor row if that row is visible. In PickOne it finishes only when the anchor
            // is a visible row.
            if (activate && Mode == ObjectListMode.PickMany && gui.Input.OnControlHold())
            {
                done = true;
            }
            else if (activate && Mode == ObjectListMode.PickMany && set.VisibleIndexOf(Selection.Anchor) >= 0)
            {
                Selection.Toggle(Selection.Anchor);
            }
            else if (activate && Mode == ObjectListMode.PickOne)
            {
                done = set.VisibleIndexOf(Selection.Anchor) >= 0;
            }

            // The header is drawn before the body because it fills the cell widths and rects used
            // by the reorder and resize code in this frame.
            DrawHeader(gui, session, set, rowIds);
            var bodyNode = gui.Node().Width(Size.Expand()).MaxHeight(Size.Expand());
            var firstVisible = -1;
            var lastVisible = -1;
            using (var scrollView = GuiControls.EnterScrollView(gui, bodyNode, default))
            {
                // The clipped iterator yields only rows inside the viewport; firstVisible and
                // lastVisible record that range for the pin availability query.
                var clippedList = Experimental.GetClippedListIterator(gui, set.VisibleCount);
                if (scrollCenterRow >= 0)
                {
                    var container = clippedList.Container.Rect;
                    // The target rect is the row's slot inside the container: row 10 gives Y plus
                    // 300, with a 20-pixel margin.
                    scrollView.ScrollView.ScrollLeastAmountToMakeRectVisible(
                        new PgRect(container.X, container.Y + scrollCenterRow * RowHeight, container.Width,
                            RowHeight), 20);
                }

                foreach (var (index, rowNode) in clippedList)
                {
                    var row = set.RowAt(index);
                    firstVisible = firstVisible < 0 ? index : firstVisible;
                    lastVisible = index;
                    // Group rows draw their own header and get no cells, selection or pins.
                    if (row.Kind is ObjectSetRowKind.Group)
                    {
                        ObjectGrouping.DrawGroupHeader(gui, session, rowNode, set, row);
                        continue;
                    }

                    // DrawRow returns true only for a left click in PickOne mode.
                    if (DrawRow(gui, session, rowNode, set, row))
                    {
                        done = true;
                    }
                }
            }

            // Runs after the body so it covers exactly the rows that were drawn this frame.
            AskPinnedAvailability(gui, set, firstVisible, lastVisible);
            if (set.IsTree)
            {
                // The tree editor's background handling is told whether the list is hovered or any
                // child started a drag.
                _treeEditor.HandleBackground(gui, session, set, listRect,
                    listActable.OnHover() || listActable.OnChildAny(Interactions.DragStart));
            }
        }

        // The drag ghost is drawn after the list node closes, outside its layout.
        _treeEditor.DrawGhost(gui, session);
        return done;
    }

    /// <summary>
    /// Moves the selection by the requested keys.
    /// </summary>
    private int HandleKeyboard(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, ObjectSet set,
        Interactable listActable)
    {
        // Up and Down win over everything else and return the new row index for scrolling.
        if (listActable.OnKeyDownWithRepeat(Key.Down))
        {
            return MoveSelection(set, 1);
        }

        if (listActable.OnKeyDownWithRepeat(Key.Up))
        {
            return MoveSelection(set, -1);
        }

        // All four keys are read before any of them is handled, so more than one can act in the
        // same frame.
        var right = listActable.OnKeyDownWithRepeat(Key.Right);
        var left = listActable.OnKeyDownWithRepeat(Key.Left);
        var toggle = listActable.OnKeyDown(Key.Enter);
        var rename = listActable.OnKeyDown(Key.F2);
        if (!right && !left && !toggle && !rename)
        {
            return -1;
        }

        // The other keys need the anchor to be a visible row.
        var index = set.VisibleIndexOf(Selection.Anchor);
        if (index < 0)
        {
            return -1;
        }

        var row = set.RowAt(index);
        if (right)
        {
            // Right on a row with no children or one already expanded moves down; on a collapsed
            // parent it only expands and does not scroll.
            if (!row.HasChildren || row.Expanded)
            {
                // Nothing to unfold, or already unfolded, so Right steps to the next row.
                return MoveSelection(set, 1);
            }

            set.SetObjectExpanded(row.ObjId, true);
        }

        if (left)
        {
            // Left collapses an expanded row; on a collapsed child it jumps to the parent and
            // returns the parent's index for scrolling; on a collapsed top-level row it does
            // nothing.
            if (row.Expanded)
            {
                set.SetObjectExpanded(row.ObjId, false);
            }
            else if (row.ParentObjId != Guid.Empty)
            {
                Select(row.ParentObjId);
                return set.VisibleIndexOf(row.ParentObjId);
            }
        }

        // Enter only changes rows that have children; in pick modes Draw takes Enter as
        // activation, so it never reaches this point.
        if (toggle && row.HasChildren)
        {
            set.ToggleObject(row.ObjId);
        }

        if (rename)
        {
            // Rename goes through the row's context commands, so it runs only if the command is
            // offered for this object and not disabled.
            var commands = Host.ClientData.GetObjectContextCommands(RowCommandContext(gui, session, set, row),
                [row.ObjId]);
            foreach (var command in commands)
            {
                if (command.CommandKey == "BaseModel::Rename" && !command.Disabled)
                {
                    command.Execute();
                }
            }
        }

        // -1 tells the caller there is nothing to scroll to.
        return -1;
    }

    private int MoveSelection(ObjectSet set, int direction)
    {
        // Moving with the keyboard ends checkbox mode. PickMany moves only the anchor and leaves
        // the picked ids alone; other modes move the selection itself. Both return the row index
        // to scroll to.
        _checkboxSelection = false;
        return Mode == ObjectListMode.PickMany
            ? Selection.MoveAnchor(set, direction)
            : Selection.Move(set, direction);
    }

    private void HighlightFirst(ObjectSet set)
    {
        // Searches forward from before row 0 for the first object row, skipping group rows; a
        // negative result means the set has no object row.
        var firstRow = set.NextObjectRow(-1, 1);
        if (firstRow < 0)
        {
            return;
        }

        // PickMany only places the cursor, so nothing is picked automatically.
        if (Mode == ObjectListMode.PickMany)
        {
            Selection.Anchor = set.RowAt(firstRow).ObjId;
            return;
        }

        Select(set.RowAt(firstRow).ObjId);
    }

    /// <summary>
    /// The pin shortcuts that rows draw, and that ask which of their targets can run.
    /// </summary>
    private int PinCount => Mode == ObjectListMode.Browse ? PinnedCommands.Get(BaseModelSettings.ListPins).Length : 0;

    /// <summary>
    /// Asks which of the visible rows each pin shortcut can run on, so the rows settle the moment they are drawn
    /// instead of through a frame where a shortcut shows active and is then clicked.
    /// </summary>
    private void AskPinnedAvailability(Gui gui, ObjectSet set, int firstVisible, int lastVisible)
    {
        // There is nothing to ask when no pins are drawn (any mode but Browse, or no pins
        // configured) or when no rows were drawn.
        if (PinCount == 0 || firstVisible < 0)
        {
            return;
        }

        // Sized for the whole visible range; group rows are skipped, so only the first count
        // entries are filled. Rows 3 to 7 with one group give an array of 5 and a count of 4.
        var ids = gui.Storage.Scratch.PushArray<Guid>(lastVisible - firstVisible + 1);
        var count = 0;
        for (var i = firstVisible; i <= lastVisible; i++)
        {
            var row = set.RowAt(i);
            if (row.Kind != ObjectSetRowKind.Group)
            {
                ids[count++] = row.ObjId;
            }
        }

        Host.ClientData.AskCommandAvailability(ids.AsSpan()[..count],
            PinnedCommands.Get(BaseModelSettings.ListPins));
    }

    /// <summary>
    /// The command context a row's menus and pin shortcuts run its commands with.
    /// </summary>
    private CommandContext RowCommandContext(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, ObjectSet set,
        ObjectSetRow row)
    {
        // InList tells commands which reference list the row belongs to; inline edit requests are
        // sent to this list's editor.
        return new CommandContext
        {
            InList = InList(session, set, row),
            Pins = BaseModelSettings.ListPins,
            OnInlineEdit = edit => BeginInlineEdit(gui, edit),
        };
    }

    /// <summary>
    /// Context for creating objects in the list owned by ownerObjId.
    /// </summary>
    public CommandContext ListCommandContext(Gui gui, ObjectSet set, Guid ownerObjId)
    {
        // In a tree, a new child appears under its owner, so the owner is expanded first and the
        // new object is then selected.
        void OnCreated(RootEntity obj)
        {
            if (set.IsTree)
            {
                set.SetObjectExpanded(ownerObjId, true);
            }

            Select(obj.ObjId);
        }

        return new CommandContext
        {
            OnInlineEdit = edit => BeginInlineEdit(gui, edit),
            OnCreated = OnCreated,
        };
    }

    private void BeginInlineEdit(Gui gui, InlineEdit edit)
    {
        // Selecting first makes the edited row the selected one; DrawRow then shows the editor in
        // that row's first column.
        Select(edit.ObjId);
        _inlineEditor.Begin(gui, edit);
    }

    private static ReferenceList? InList(Torridor.Data.DatabaseLayer.DbSession session, ObjectSet set, ObjectSetRow row)
    {
        // A child row in a tree belongs to the reference that links its parent to it; null if
        // there is none.
        if (row.ParentObjId != Guid.Empty && set.Tree is { } tree)
        {
            var connecting = ObjectTreeEditor.ConnectingReference(session, tree, row.ParentObjId, row.ObjId);
            return connecting is null ? null : new ReferenceList(row.ParentObjId, connecting);
        }

        // Otherwise the row belongs to the reference that the set itself lists, if the set has
        // one.
        return set.TryGetReference(session.ModelCollection, out var ownerId, out var reference)
            ? new ReferenceList(ownerId, reference)
            : null;
    }

    /// <summary>
    /// Opens the context menu for the selection. Detaching is offered only when every selected row shares the row's
    /// parent, and a single selected tree row also offers the commands of its child list.
    /// </summary>
    private void OpenRowMenu(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, ObjectSet set, ObjectSetRow row)
    {
        // Commands act on the whole selection in visible order, not only on the clicked row.
        var context = RowCommandContext(gui, session, set, row);
        var selected = Selection.InVisibleOrder(set);
        if (!SharesParent(set, selected, row.ParentObjId))
        {
            context = context with { InList = null };
        }

        // A single selected tree row that owns a child list gets a combined menu: create-style
        // list commands with that row as owner, followed by the normal object commands.
        if (set.Tree is { } tree && selected.Length == 1 && ObjectTreeEditor.ChildReference(session, tree, row.ObjId) is
                { } children)
        {
            GuiControls.OpenContextMenu(gui, builder =>
            {
                builder
                    .ListCommands(ListCommandContext(gui, set, row.ObjId),
                        new RootEntity { DbSession = session, ObjId = row.ObjId }, children)
                    .ObjectCommands(context, selected);
            });
            return;
        }

        GuiControls.OpenObjectContextMenu(gui, context, selected);
    }

    /// <summary>
    /// Each selected id is looked up through its visible row. An empty selection returns true.
    /// </summary>
    internal static bool SharesParent(ObjectSet set, Guid[] selected, Guid parent)
    {
        foreach (var objId in selected)
        {
            if (set.RowAt(set.VisibleIndexOf(objId)).ParentObjId != parent)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The header calls this with Guid.Empty and a null context, and rows that are neither hovered
    /// nor selected also pass null, so placeholders keep the pin column the same width everywhere.
    /// </summary>
    private static void DrawPinColumn(Gui gui, int pinCount, Guid objId, CommandContext? context)
    {
        if (pinCount == 0)
        {
            return;
        }

        using var pins = gui.Node().Height(Size.Expand()).FlowX()
            .Gap(6).PaddingRight(CellPaddingX).ContentAlignY(0.5f).Enter();
        var command = PinnedCommands.Get(BaseModelSettings.ListPins);
        for (var i = 0; i < pinCount; i++)
        {
            // A 14-pixel blank keeps alignment when there is no context or the command is not
            // offered for this object.
            if (context is null || !Host.ClientData.Host.TryGetCommandOn(command[i], objId, context, out var button))
            {
                gui.Node().Width(14);
                continue;
            }

            // Grey pins are drawn disabled, show the reason in their tooltip, get no hand cursor
            // and ignore clicks.
            var grey = button.Availability.AvailabilityType == Torridor.Data.AvailabilityType.Grey;
            var image = Icons.DrawIcon(gui, button.Icon ?? Icons.Default, 14,
                grey ? Colors.TextDisabled : null);
            var actable = image.GetInteractable();
            GuiControls.AddTooltip(gui, image,
                new Tooltip(grey ? button.Availability.GreyedOutReason : button.Title, default));
            if (actable.OnHover() && !grey)
            {
                gui.SetCursor(PgCursor.Hand);
            }

            if (!grey && actable.OnClick(MouseButtons.Left))
            {
                Host.ClientData.Host.RunCommandOn(command[i], objId, context);
            }
        }
    }

    /// <summary>
    /// Adds a column for a field the user picks among those the list does not show yet.
    /// </summary>
    private void AddColumn(Torridor.Data.DatabaseLayer.DbSession session)
    {
        // Only fields not already shown are offered, so the picker never adds a duplicate column.
        var type = session.ModelCollection.GetById<Torridor.Data.Model.EntityDefinition>(_columnsFor);
        var options = type.GetAllFieldDefinitions()
            .Where(field => Columns.All(column => column.FieldId != field.Id))
            .ToArray();

        // The picker runs asynchronously, so the column is added and stored later, after the user
        // chooses; a cancelled pick returns null and changes nothing.
        Host.ClientData.Run(UiText.AddColumn, async () =>
        {
            var field = await Host.ClientData.PickFromList(UiText.AddColumn, options, x => x.Label,
                x => x.TypeIcon);
            if (field is null)
            {
                return;
            }

            Columns.Add(new ObjectListColumn
            {
                FieldId = field.Id,
                Weight = Columns.Count == 0 ? DefaultFirstColumnWeight : DefaultColumnWeight,
            });
            Store();
        });
    }

    private void EnsureColumns(Torridor.Data.Model.EntityDefinition type)
    {
        // Columns are reloaded only when the type changes; later changes from settings come in
        // through SyncFromSettings.
        if (_columnsFor == type.Id)
        {
            return;
        }

        _columnsFor = type.Id;
        _stateKey = StateKey(type.Id);

        Columns.Clear();
        if (Restore(type))
        {
            return;
        }

        EnsureDefaultColumns(type);
    }

    private void EnsureDefaultColumns(Torridor.Data.Model.EntityDefinition type)
    {
        // Default to the object's name plus up to three further fields, skipping computed ones, the type's own
        // display name field and the fields every object has.
        Columns.Add(new ObjectListColumn
        {
            FieldId = RootEntity.Fields.DisplayName,
            Weight = DefaultFirstColumnWeight,
        });
        foreach (var field in type.GetAllFieldDefinitions())
        {
            if (Columns.Count == 4)
            {
                break;
            }

            if (field.IsComputed || field == type.DisplayNameField || field.OwningEntity.Id == RootEntity.TypId)
            {
                continue;
            }

            Columns.Add(new ObjectListColumn
            {
                FieldId = field.Id,
                Weight = DefaultColumnWeight,
            });
        }
    }

    /// <summary>
    /// The key object is built once per type id from its string form and then reused.
    /// </summary>
    private static SettingKey<ObjectListState> StateKey(Guid typId)
    {
        if (!StateKeys.TryGetValue(typId, out var key))
        {
            StateKeys[typId] = key = BaseModelSettings.ObjectListColumns.For(typId.ToString());
        }

        return key;
    }

    /// <summary>
    /// Returns false when nothing is stored or no stored column still resolves, and EnsureColumns
    /// then builds defaults.
    /// </summary>
    private bool Restore(Torridor.Data.Model.EntityDefinition type)
    {
        var state = Host.ClientData.GetSetting(_stateKey);
        return state is not null && Apply(type, state);
    }

    /// <summary>
    /// Applies persisted changes made elsewhere, such as removing a column from another list of this type. A drag in
    /// progress owns the columns, and a state this list applied or wrote itself is skipped.
    /// </summary>
    private void SyncFromSettings(Torridor.Data.Model.EntityDefinition type)
    {
        // Any other list's write produces a different state object, so the reference check picks
        // it up; when Apply keeps nothing, defaults are built, and because Apply has already
        // recorded that state it is not applied again on the next frame.
        if (_reorder.Dragged is null && Host.ClientData.GetSetting(_stateKey) is { } state &&
            !ReferenceEquals(state, _applied))
        {
            Columns.Clear();
            if (!Apply(type, state))
            {
                EnsureDefaultColumns(type);
            }
        }
    }

    private bool Apply(Torridor.Data.Model.EntityDefinition type, ObjectListState state)
    {
        // Recorded before filtering, so the state counts as applied even when none of its columns
        // survive.
        _applied = state;
        foreach (var column in state.Columns)
        {
            // Columns whose field no longer exists in the model are dropped.
            if (type.Model.Collection.TryGetById<Torridor.Data.Model.FieldDefinition>(column.FieldId,
                    out _))
            {
                Columns.Add(column);
            }
        }

        return Columns.Count > 0;
    }

    private void Store()
    {
        // A snapshot of the columns is assigned to _applied before it is written, so when the
        // setting hands back this same object, SyncFromSettings skips it.
        _applied = new ObjectListState(Columns.ToArray());
        Host.ClientData.SetSetting(_stateKey, _applied!);
    }

    private void DrawHeader(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, ObjectSet set,
        ReadOnlySpan<Guid> rows)
    {
        var headerWidget = gui.Node().Name("list-header").Width(Size.Expand()).Height(26)
            .FlowX()
            .ContentAlignY(0.5f);
        using var header = headerWidget.Enter();
        var headerRect = gui.CurrentNode.Rect;
        // One-pixel divider along the bottom of the header.
        gui.DrawRect(headerRect.X, headerRect.Bottom - 1, headerRect.Width, 1, Colors.Divider);
        var innerRect = gui.CurrentNode.ComputeInnerRect();
        // Same width as the row selection slot; the select-all checkbox appears only in Browse.
        using (gui.Node().Width(SelectionColumnWidth).Height(Size.Expand()).ContentAlign(0.5f).Enter())
        {
            if (Mode == ObjectListMode.Browse)
            {
                DrawSelectAll(gui, rows);
            }
        }

        _headerCellWidths.Clear();
        _headerCells.Clear();
        if (_headerCellRects.Length < Columns.Count)
        {
            _headerCellRects = new PgRect[Columns.Count];
        }

        for (var i = 0; i < Columns.Count; i++)
        {
            var column = Columns[i];
            // An unresolved field keeps a zero width and a default rect, so both lists stay
            // indexed like Columns; its cell is not drawn.
            _headerCellRects[i] = default;
            if (!session.ModelCollection.TryGetById<Torridor.Data.Model.FieldDefinition>(column.FieldId, out var field))
            {
                _headerCellWidths.Add(0);
                continue;
            }

            // Scoping by field id keeps each header cell's interaction state with its field when
            // columns are reordered.
            using var cellScope = gui.EnterDataScope(column.FieldId.GetHashCode());
            var cell = DrawHeaderCell(gui, session, set, column.FieldId, innerRect, field.Label,
                Size.Expand(column.Weight), IsRightAligned(field));
            _headerCellWidths.Add(cell.Rect.Width);
            _headerCells.Add((i, cell));
            // LiftOut gives the rect the cell occupies during a reorder, used below to find which
            // column the dragged one is over.
            _headerCellRects[i] = _reorder.LiftOut(gui, cell, column.FieldId);
        }

        // The pin placeholder and the PickOne mark slot in the header match the widths that rows
        // reserve.
        DrawPinColumn(gui, PinCount, Guid.Empty, null);
        if (Mode == ObjectListMode.PickOne)
        {
            gui.Node().Width(CurrentMarkWidth);
        }

        if (_reorder.Dragged is { } draggedField)
        {
            // While a column is dragged, it is swapped with the column it passes, and each swap is
            // stored right away; resize handles are not drawn during a drag.
            if (DragReorder.TrySwap(Columns, IndexOfColumn(draggedField), _reorder.Rect,
                    _headerCellRects.AsSpan(0, Columns.Count), out _))
            {
                Store();
            }

            return;
        }

        _reorder.Dropped = false;

        foreach (var (columnIndex, cell) in _headerCells)
        {
            // The first column gets no handle; every other column's handle sits on its left edge
            // and resizes it against its left neighbour.
            if (columnIndex != 0)
            {
                using var resizeScope = gui.EnterDataScope(Columns[columnIndex].FieldId.GetHashCode());
                DrawResizeHandle(gui, cell, columnIndex);
            }
        }
    }

    private LayoutNode DrawHeaderCell(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, ObjectSet set,
        Guid fieldId, PgRect barRect, string title, Size width, bool rightAligned)
    {
        var cell = gui.Node().Name("column-header").Width(width).MinWidth(0).Height(Size.Expand()).PaddingX(CellPaddingX)
            .FlowX().Gap(8).ContentAlign(rightAligned ? 1 : 0, 0.5f);
        using (cell.Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            // With no query, no column shows a sort state and clicks change nothing.
            var sorts = set.Query?.Sorts ?? [];
            var sortIndex = IndexOfSort(sorts, fieldId);
            var sorted = sortIndex >= 0;
            // The reorder helper decides whether this cell is being dragged; a dragging cell does
            // not also toggle the sort on release.
            var dragging = _reorder.Handle(gui, interactable, gui.CurrentNode, fieldId, barRect);
            // Cells animate into new positions during a reorder, except the one being dragged.
            gui.AnimateNode(gui.CurrentNode, _reorder.IsAnimating(gui) && !dragging);
            gui.SetClipRect(gui.CurrentNode.Rect);
            if (dragging || interactable.OnHover())
            {
                gui.DrawBackgroundRect(Colors.SurfaceHover);
            }

            gui.SetWordWrap(WordWrap.Disable);
            gui.SetTextSize(12);
            // Sorted columns show in the accent colour and semibold, with an arrow for direction;
            // others become brighter on hover.
            gui.SetTextColor(sorted ? Colors.Accent
                : interactable.OnHover() ? Colors.TextSecondary : Colors.TextHint);
            if (sorted)
            {
                gui.SetTextFont(Fonts.FontSemiBold);
            }

            gui.DrawText(sorted
                ? $"{title} {(sorts[sortIndex].Descending ? "↓" : "↑")}"
                : title);
            if (!dragging && interactable.OnClick(MouseButtons.Left))
            {
                ToggleSort(set, fieldId);
            }

            // Right-click opens column management for this header.
            if (interactable.OnContextClick())
            {
                OpenHeaderContextMenu(gui, session, fieldId);
            }

            return gui.CurrentNode;
        }
    }

    /// <summary>
    /// Column management for a header: add any field of the type, remove this one. Reordering is the drag above.
    /// </summary>
    private void OpenHeaderContextMenu(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, Guid fieldId)
    {
        GuiControls.OpenContextMenu(gui, builder =>
        {
            builder.Add(UiText.AddColumn, Icons.Plus, () => AddColumn(session));
            builder.Add(UiText.RemoveColumn, Icons.Cross,
                () =>
                {
                    // Removing the last column stores an empty state; any list that reads it
                    // through Apply gets false back and falls back to default columns.
                    Columns.RemoveAll(x => x.FieldId == fieldId);
                    Store();
                });
        });
    }

    /// <summary>
    /// Where a field's column sits now, for resolving a reorder drag.
    /// </summary>
    private int IndexOfColumn(Guid fieldId)
    {
        // Returns -1 when the field is no longer among the columns.
        for (var i = 0; i < Columns.Count; i++)
        {
            if (Columns[i].FieldId == fieldId)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Drag handle between a column and the one before it: the two flex weights share their combined width
    /// between them, so growing one column takes from its neighbour rather than leaving a gap at the end.
    /// </summary>
    private void DrawResizeHandle(Gui gui, LayoutNode cell, int columnIndex)
    {
        var drag = default(DragArgs);
        // A 6-pixel strip centred on the cell's left edge by the -3 offset.
        using (gui.Node().Width(6).Height(Size.Expand()).PositionRelativeTo(cell).SelfOffsetX(-3).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            var dragging = interactable.OnDrag(ref drag);
            if (interactable.OnHover() || dragging)
            {
                var rect = gui.CurrentNode.Rect;
                gui.SetCursor(PgCursor.HorizontalResize);
                gui.DrawRect(rect.Center.X, rect.Y, 1, rect.Height, Colors.GridLine);
            }

            // At the start of a drag every weight is replaced by its on-screen width, at least
            // MinColumnWidth, so an unresolved column's zero width becomes 40.
            if (interactable.OnDragStart())
            {
                // Resize against the widths on screen, so the first pixel of drag starts where the column is rather
                // than snapping to whatever fixed starting width the weights convert to.
                for (var i = 0; i < Columns.Count; i++)
                {
                    SetColumnWeight(i, MathF.Max(_headerCellWidths[i], MinColumnWidth));
                }

                _resizeLeftStart = Columns[columnIndex - 1].Weight;
                _resizeRightStart = Columns[columnIndex].Weight;
            }

            if (dragging)
            {
                // Stored before this frame's new weights are set, so each save holds the weights
                // from the previous frame.
                Store();
                // The pair keeps its combined width. With 200 left, 100 right and a drag of +150,
                // left is clamped from 350 to 260 and right becomes 40.
                var total = _resizeLeftStart + _resizeRightStart;
                var left =
                    Math.Clamp(_resizeLeftStart + drag.AccumulatedDragDelta.X, MinColumnWidth,
                        total - MinColumnWidth);
                SetColumnWeight(columnIndex - 1, left);
                SetColumnWeight(columnIndex, total - left);
            }
        }
    }

    /// <summary>
    /// The changed entry is written back into the list at the same index.
    /// </summary>
    private void SetColumnWeight(int columnIndex, float weight)
    {
        var column = Columns[columnIndex];
        column.Weight = weight;
        Columns[columnIndex] = column;
    }

    public void Select(Guid objId)
    {
        // Replaces the selection with one object and ends checkbox mode.
        Selection.Select(objId);
        _checkboxSelection = false;
    }

    /// <summary>
    /// Checkboxes stay visible on selected rows in PickMany, after a checkbox has been used, or
    /// when more than one object is selected.
    /// </summary>
    private bool ShowCheckboxes => Mode == ObjectListMode.PickMany || _checkboxSelection ||
                                   Selection.Selected.Count > 1;

    private void DrawSelectAll(Gui gui, ReadOnlySpan<Guid> rows)
    {
        // Shown checked only when there are rows and all of them are selected; any change first
        // clears the selection and then, if checked, selects every row.
        var selectAll = GuiControls.Checkbox(gui, rows.Length > 0 && AllSelected(rows));
        if (!selectAll.Changed)
        {
            return;
        }

        Selection.Selected.Clear();
        _checkboxSelection = selectAll.Value;
        if (selectAll.Value)
        {
            foreach (var objId in rows)
            {
                Selection.Selected.Add(objId);
            }
        }
    }

    private bool AllSelected(ReadOnlySpan<Guid> rows)
    {
        // If fewer ids are selected than there are rows, they cannot cover all of them, so the
        // loop is skipped.
        if (Selection.Selected.Count < rows.Length)
        {
            return false;
        }

        foreach (var objId in rows)
        {
            if (!Selection.Selected.Contains(objId))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Draws the selection column: the checkbox, shown on hover or while checkboxes are on, toggles the row in and
    /// out of the selection; otherwise, and always when picking one, the object's icon takes the slot.
    /// </summary>
    private void DrawSelectionSlot(Gui gui, RootEntity obj)
    {
        // A 22-pixel box centred in the wider selection column.
        var slot = gui.Node().Width(22).Height(22).ContentAlign(0.5f);
        using (slot.Enter())
        {
            // Stays hovered over the checkbox it shows, which would otherwise take the pointer from it.
            var interactable = gui.CurrentNode.GetInteractable().IgnorePropagation();
            var selected = Selection.Selected.Contains(obj.ObjId);
            // PickOne never shows checkboxes. Otherwise the checkbox appears on hover, while a
            // drag starts inside the slot, or on a selected row while checkboxes are on.
            if (Mode != ObjectListMode.PickOne &&
                (interactable.OnHover() || interactable.OnChildAny(Interactions.DragStart) ||
                 (selected && ShowCheckboxes)))
            {
                var checkbox = GuiControls.Checkbox(gui, selected);
                if (checkbox.Changed)
                {
                    SetChecked(obj.ObjId);
                }

                return;
            }

            gui.SetTextColor(Colors.TextMuted);
            GuiControls.DrawObjectIcon(gui, obj, 18);
        }
    }

    private void SetChecked(Guid objId)
    {
        Selection.Toggle(objId);
        // Checkbox mode stays on as long as anything remains selected.
        _checkboxSelection = Selection.Selected.Count > 0;
    }

    private bool DrawRow(Gui gui, Torridor.Data.DatabaseLayer.DbSession session, LayoutNode node, ObjectSet set,
        ObjectSetRow row)
    {
        var objId = row.ObjId;
        var done = false;
        // Tree rows are indented by depth: depth 2 adds 32 pixels of left padding.
        var rowWidget = node.Name("row").Width(Size.Expand()).Height(RowHeight).FlowX()
            .PaddingLeft(row.Depth * IndentWidth).ContentAlignY(0.5f);
        using (rowWidget.Enter())
        {
            var rowActable = gui.CurrentNode.GetInteractable();
            var rect = gui.CurrentNode.Rect;
            var hovered = rowActable.OnHover() || rowActable.OnChildAny(Interactions.DragStart);
            // In PickMany the highlight follows the anchor, the keyboard cursor, while the picked
            // ids are shown by their checkboxes.
            var selectedBackground =
                Mode == ObjectListMode.PickMany ? Selection.Anchor == objId : Selection.Selected.Contains(objId);
            if (selectedBackground)
            {
                gui.DrawBackgroundRect(Colors.AccentSubtle);
            }
            else if (hovered)
            {
                gui.DrawBackgroundRect(Colors.SurfaceSubtle);
            }

            gui.DrawRect(rect.X, rect.Bottom - 1, rect.Width, 1, Colors.Divider);
            // One guide line per depth level, starting just after the selection column and spaced
            // IndentWidth apart.
            if (row.Depth > 0 && set.IsTree)
            {
                gui.DrawLinesX(
                    new System.Numerics.Vector2(rect.X + SelectionColumnWidth + 8, rect.Top), IndentWidth, rect.Height,
                    row.Depth, Colors.Divider);
            }

            // Tree drag editing is active only while browsing.
            if (set.IsTree && Mode == ObjectListMode.Browse)
            {
                _treeEditor.HandleRow(gui, session, set, rowActable, rect, objId, hovered);
            }

            // Clicks are ignored while the row is being dragged. Browse passes the click to
            // Selection.Click with the gui, PickOne selects and finishes, PickMany toggles the
            // row.
            if ((!rowActable.IsDragging()) && rowActable.OnClick(MouseButtons.Left))
            {
                switch (Mode)
                {
                    case ObjectListMode.Browse:
                        Selection.Click(gui, set, objId);
                        break;
                    case ObjectListMode.PickOne:
                        Select(objId);
                        done = true;
                        break;
                    case ObjectListMode.PickMany:
                        Selection.Toggle(objId);
                        break;
                }
            }

            // Opening is offered only while browsing, with the open mode reported by the click.
            if (Mode == ObjectListMode.Browse && rowActable.OnOpenClick(gui, out var openMode))
            {
                Host.ClientData.Open(objId, new Host.OpenOptions { Mode = openMode });
            }

            if (Mode == ObjectListMode.Browse && rowActable.OnContextClick())
            {
                // Right-clicking an unselected row selects only it; right-clicking a selected row
                // keeps a multiple selection for the menu.
                if (!Selection.Selected.Contains(objId))
                {
                    Select(objId);
                }

                OpenRowMenu(gui, session, set, row);
            }

            // When the object does not exist in the session, the row keeps its background and
            // clicks but draws no cells or pins.
            var fetched = session.LookupObj<RootEntity>(objId);
            if (fetched.Presence != Torridor.Data.DatabaseLayer.ObjPresence.Exists)
            {
                return done;
            }

            var obj = fetched.Value!;

            using (gui.Node().Width(SelectionColumnWidth).Height(Size.Expand()).ContentAlign(0.5f).Enter())
            {
                DrawSelectionSlot(gui, obj);
            }

            if (set.IsTree)
            {
                // In a tree the chevron slot is always reserved so columns stay aligned; only rows
                // with children draw a chevron that expands or collapses them.
                using (gui.Node().Width(IndentWidth).Height(Size.Expand()).ContentAlign(0.5f).Enter())
                {
                    if (row.HasChildren)
                    {
                        var chevron = gui.CurrentNode.GetInteractable();
                        if (chevron.OnHover())
                        {
                            gui.SetCursor(PgCursor.Hand);
                        }

                        if (chevron.OnClick(MouseButtons.Left))
                        {
                            set.ToggleObject(objId);
                        }

                        Icons.DrawIcon(gui, row.Expanded ? Icons.ChevronDown : Icons.ChevronRight, 10,
                            Colors.TextMuted);
                    }
                }
            }

            for (var i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i];
                // Unresolved fields are skipped here as in the header, so the remaining cells stay
                // under their headers.
                if (!session.ModelCollection.TryGetById<Torridor.Data.Model.FieldDefinition>(column.FieldId,
                        out var field))
                {
                    continue;
                }

                using var cellScope = gui.EnterDataScope(column.FieldId.GetHashCode());
                var cellWidget = gui.Node().Name("cell").Width(Size.Expand(column.Weight)).MinWidth(0)
                    .Height(Size.Expand())
                    .PaddingX(CellPaddingX).FlowX().Gap(8)
                    .ContentAlign(IsRightAligned(field) ? 1 : 0, 0.5f);
                using (cellWidget.Enter())
                {
                    // Same animation rule as the header: every cell follows a reorder except those
                    // of the column being dragged.
                    gui.AnimateNode(gui.CurrentNode, _reorder.IsAnimating(gui) && !_reorder.IsDragging(column.FieldId));
                    gui.SetClipRect(gui.CurrentNode.Rect);
                    gui.SetWordWrap(WordWrap.Disable);
                    // While this row is being edited, the inline editor takes the place of the
                    // first cell's value.
                    if (i == 0 && _inlineEditor.IsEditing(objId))
                    {
                        _inlineEditor.Draw(gui, session);
                        continue;
                    }

                    gui.SetTextSize(13);
                    gui.SetTextColor(i == 0 ? Colors.TextTitle : Colors.TextSecondary);
                    // The field type's UI draws the value, so each field type decides how its cell
                    // looks.
                    Host.ClientData.Host.Widgets.FieldTypeUi(field.FieldType)
                        .DrawTableCellValue(gui, session, objId, field);
                }
            }

            var pinCount = PinCount;
            // Pins become active only on hovered or selected rows; other rows pass a null context
            // and get placeholders.
            var revealPin = pinCount > 0 && (hovered || Selection.Selected.Contains(objId));
            DrawPinColumn(gui, pinCount, objId, revealPin ? RowCommandContext(gui, session, set, row) : null);
            if (Mode == ObjectListMode.PickOne)
            {
                using (gui.Node().Width(CurrentMarkWidth).Height(Size.Expand()).ContentAlign(0.5f).Enter())
                {
                    // Marks the current object among the choices.
                    if (objId == Current)
                    {
                        Icons.DrawIcon(gui, Icons.Check, 14, Colors.Accent);
                    }
                }
            }
        }

        return done;
    }

    private static int IndexOfSort(QuerySort[] sorts, Guid fieldId)
    {
        // Returns the position of the field in the sort list, or -1 when it is not sorted.
        for (var i = 0; i < sorts.Length; i++)
        {
            if (sorts[i].FieldId == fieldId)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// A click cycles a column through ascending, descending and off; sorting by a column not yet sorted replaces
    /// the other sorts.
    /// </summary>
    private static void ToggleSort(ObjectSet set, Guid fieldId)
    {
        var query = set.Query;
        if (query is null)
        {
            return;
        }

        var index = IndexOfSort(query.Sorts, fieldId);
        if (index < 0)
        {
            // With sorts [A up, B down], clicking C gives [C up], clicking A gives [A down, B
            // down], and clicking B removes it, leaving [A up].
            query.Sorts = [new QuerySort { FieldId = fieldId }];
        }
        else if (!query.Sorts[index].Descending)
        {
            query.Sorts =
            [
                ..query.Sorts[..index],
                new QuerySort { FieldId = fieldId, Descending = true },
                ..query.Sorts[(index + 1)..],
            ];
        }
        else
        {
            query.Sorts = [..query.Sorts[..index], ..query.Sorts[(index + 1)..]];
        }

        // The set is told the query may have changed, since the sorts were replaced in place on
        // the query.
        set.QueryMightHaveChanged();
    }

    private static bool IsRightAligned(Torridor.Data.Model.FieldDefinition field)
    {
        // Integer and decimal fields are right-aligned in both header and cells.
        return field.FieldType.FullKey is "BaseModel::Integer" or "BaseModel::Decimal";
    }
}
