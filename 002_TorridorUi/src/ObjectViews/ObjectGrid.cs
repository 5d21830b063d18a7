/*
 * Draws an editable spreadsheet-style grid for one entity type: a header row of field columns,
 * then one row per visible entry of an ObjectSet, which may be an object row or a group header.
 * Draw runs each frame and does its work in order: it rebuilds columns when the type changes,
 * handles keyboard selection, lays out header cells (recording widths and line positions), then
 * draws only the clipped visible rows. Columns, SelectedCell and the edit context persist across
 * frames and are shared with the context-menu and picker callbacks. Header drawing must fill
 * columnLineX and columnPixelWidths before the rows use them for grid lines and resizing.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Torridor.Diagnostics;

namespace Torridor.Ui.ObjectViews;

internal sealed class ObjectGrid
{
    /// <summary>
    /// Every row, including group headers, is assumed to be this tall: the scroll-to-row math
    /// multiplies the row index by it, and it also sets the width of the leading corner column.
    /// </summary>
    private const float RowHeight = 30;
    /// <summary>
    /// Floor for a column's width when its measured width is frozen into a weight, and for each
    /// column of a pair while dragging a resize handle.
    /// </summary>
    private const float MinColumnWidth = 40;
    private const float lineWidth = 0.5f;
    /// <summary>
    /// Used both to draw pills and to measure them in ComputeFittingPillCount, so the two stay
    /// consistent only while they share this value.
    /// </summary>
    private const float pillInnerXPadding = 7f;

    /// <summary>
    /// Replaced wholesale by EnsureColumns, the remove-column menu and AddColumn, while the resize
    /// code mutates entries in place; a SizeWeight of 0 means the column is sized to fit its
    /// content.
    /// </summary>
    public Column[] Columns = [];

    /// <summary>
    /// ColIdx null means the whole row is selected rather than one cell.
    /// </summary>
    public Cell? SelectedCell;

    public readonly EditContext EditContext = new();

    private readonly CellEditorSlot _cellEditor = new();
    /// <summary>
    /// The type the current Columns were built for, so Columns is rebuilt only when Draw is called
    /// with a different type, and user-added or removed columns survive until then.
    /// </summary>
    private EntityDefinition? _columnsFor;

    private void EnsureColumns(EntityDefinition type)
    {
        if (_columnsFor == type) return;
        _columnsFor = type;
        // Fields owned by the root entity are left out; the new columns start with SizeWeight 0,
        // so they first size to their content.
        Columns = type.GetAllFieldDefinitions()
            .Where(x => x.OwningEntity.Id != RootEntity.TypId)
            .Select(x => new Column { Field = x })
            .ToArray();
    }

    /// <summary>
    /// Returns null when nothing is selected. The field id is null for a whole-row selection, or
    /// when the stored column index no longer exists because a column was removed after selecting.
    /// </summary>
    public (Guid Id, Guid? FldId)? SelectedObjAndField()
    {
        var cell = SelectedCell;
        if (cell is null) return null;

        if (cell.Value.ColIdx is {} colIdx && colIdx < Columns.Length)
            return (cell.Value.ObjId, Columns[colIdx].Field.Id);

        return (cell.Value.ObjId, null);
    }

    public void Draw(Gui gui, DbSession session, EntityDefinition type, ObjectSet set)
    {
        using var trace = Systrace.BeginEvent("ObjectGrid.Draw");
        EnsureColumns(type);
        set.Update(session);
        _ = set.Ids;
        var query = set.Query;
        // Stays -1 unless an arrow key moves the selection this frame; the scroll view reads it
        // after the headers are drawn.
        var scrollToIndex = -1;

        using var gridNode = gui.Node().Name("object-grid").Width(Size.Expand()).MaxHeight(Size.Expand()).Enter();
        // These locals are assigned inside the "columns" scope below; the local functions capture
        // them, so they may only be called after that assignment.
        TableLayouter table;
        View<float> columnPixelWidths;
        View<float> columnLineX;
        View<Size> columnSizes2;
        View<float> resizeStartColumnWidths;
        Interactable gridActable;
        var columns = Columns;
        var colCount = columns.Length;

        void DrawColHeader(int colIdx, Column column, Size size)
        {
            // Table column 0 is the corner or row-handle column, so field column i lives at table
            // column i + 1; table row 0 is the header.
            var cellNode = table.GetCellNode(colIdx + 1, 0).Padding(5);
            var wrapper = GetTableCellWrapperNode(cellNode, size).Height(Size.Expand()).ContentAlignY(0.5f);

            // record where content starts & ends, for resizing
            columnPixelWidths[colIdx] = wrapper.Rect.Width;
            // columnLineX slots 0 and 1 hold the corner cell's left and right edges, so field
            // column i's right edge goes to slot i + 2.
            columnLineX[colIdx + 2] = wrapper.Rect.Right - lineWidth;
            // A fit-to-content column is frozen once it has been fitting for more than one frame,
            // so its measured width is settled. Its current pixel width becomes an expand weight,
            // at least 40, so a 25 px column becomes weight 40. The counter is reset for a later
            // return to fit mode.
            if (columns[colIdx].SizeWeight == 0f && columns[colIdx].FramesSinceSizeWeightWasFirstZero > 1)
            {
                columns[colIdx].SizeWeight = Math.Max(wrapper.Rect.Width, MinColumnWidth);
                columnSizes2[colIdx] = Size.Expand(columns[colIdx].SizeWeight);
                columns[colIdx].FramesSinceSizeWeightWasFirstZero = 0;
            }

            var headerInteractable = wrapper.GetInteractable();
            // Only plain field definitions whose type supports sorting react to a left click;
            // because this is an else-if, a context click is only checked when no sort toggle
            // happened.
            if (column.Field is FieldDefinition { FieldType.SupportsSorting: true } && headerInteractable.OnClick(MouseButtons.Left))
            {
                ToggleSort(set, column.Field.Id);
            }
            else if (headerInteractable.OnContextClick())
            {
                OpenColumnContextMenu(gui, column.Field, type);
            }

            using (cellNode.Enter())
            {
                gui.CurrentNode.FlowX();

                Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);

                if (column.Field is FieldDefinition fld)
                {
                    if (fld.Icon is { } icon)
                        Icons.DrawIcon(gui, icon, 16);
                    else if (fld.FieldType.Icon is { } fieldTypeIcon)
                        Icons.DrawIcon(gui, fieldTypeIcon, 16);
                }

                gui.SetTextColor(in Colors.TextTitle);
                using (gui.Node().Width(Size.Expand()).Enter())
                {
                    gui.SetClipRect(gui.CurrentNode.Rect);
                    gui.DrawText(column.Field.Label);
                }

                // An ascending sort on this field shows a down chevron and a descending one an up
                // chevron.
                foreach (var x in query.Sorts)
                {
                    if (x.FieldId == column.Field.Id)
                        Icons.DrawIcon(gui, x.Descending ? Icons.ChevronUp : Icons.ChevronDown, 14);
                }
            }

            DrawTableCellGrid(gui, wrapper, colIdx, 0, false, columns, columnSizes2, resizeStartColumnWidths, columnPixelWidths);
        }

        void MoveSelection(int dx, int dy)
        {
            // Without columns there is nothing to select.
            if (colCount == 0) return;
            // With no selection, an empty id stands in so that the lookup below yields a row index
            // that triggers a search for the nearest object row.
            var cell = SelectedCell ?? new Cell { ObjId = Guid.Empty, ColIdx = null };
            var currRow = set.VisibleIndexOf(cell.ObjId);

            // Group header rows are skipped by asking the set for the next object row in the
            // direction of travel; a pure horizontal move keeps the current row unless it is no
            // longer visible.
            if (dy != 0 || currRow < 0)
                currRow = set.NextObjectRow(currRow, dy < 0 ? -1 : 1);
            if (currRow < 0) return;

            Cell newSel = new() { ObjId = set.RowAt(currRow).ObjId, ColIdx = null };
            // From column 0, Left falls back to selecting the whole row; otherwise the column is
            // clamped, so with 3 columns, Right from index 2 stays at 2. From a whole-row
            // selection only Right enters the grid, at column 0.
            if (cell.ColIdx is {} colIdx)
            {
                if (colIdx != 0 || dx != -1)
                    newSel.ColIdx = Math.Clamp(colIdx + dx, 0, colCount - 1);
            }
            else if (dx == 1)
                newSel.ColIdx = 0;

            SelectedCell = newSel;
            scrollToIndex = currRow;
        }

        void DrawColumnLines(float top, float bottom)
        {
            // NaN marks that no object row has been drawn since the last group header, so there is
            // no segment to draw.
            if (float.IsNaN(top)) return;
            // colCount + 2 lines: the corner cell's left and right edges plus the right edge of
            // every field column.
            for (var i = 0; i < colCount + 2; i++)
                Drawing.DrawRect(gui, columnLineX[i], top, lineWidth, bottom - top, in Colors.GridLine);
        }

        void DrawTableCell(int colIdx, int tableRowIdx, Guid objId, Size size, Column column, Interactable rowActable, bool rowClicked, ValidationError[] errors)
        {
            var cellNode = table
                .GetCellNode(colIdx + 1, tableRowIdx).Name("cell").Padding(5).ContentAlignY(0.5f);
            var wrapper = GetTableCellWrapperNode(cellNode, size)
                .Height(Size.Expand()).ContentAlignY(0.5f);
            var selected = SelectedCell is { } cSel &&
                           cSel.ObjId == objId &&
                           cSel.ColIdx == colIdx;
            // A click on the row selects the cell only if the mouse lies inside this cell's
            // wrapper, so one row click picks exactly one cell.
            if (!selected && rowClicked && wrapper.Rect.Contains(gui.Input.MousePosition))
                SelectedCell = new Cell { ObjId = objId, ColIdx = colIdx };

            var fieldErrors = errors.GetErrorsForFld(objId, column.Field.Id);
            var hasError = fieldErrors.Length != 0;
            if (selected || hasError)
            {
                var strokeRect = wrapper.Rect;
                strokeRect.Left -= 0.5f;
                strokeRect.Top -= 0.5f;
                // The error colour wins over focus; the stroke is 2 px when selected and 1 px for
                // an unselected cell with errors.
                gui.DrawSdRect(strokeRect, 2).Stroke(hasError ? Colors.Error : Colors.Focus, 0.5f * (selected ? 4 : 2));
            }
            // Editing needs the cell to be selected, the field to be neither computed nor
            // read-only, not server-owned, and, for separately controlled fields, read-write
            // access on this object.
            var canEdit = selected &&
                          column.Field is not (FieldDefinition { IsComputed: true } or FieldDefinition { IsReadOnly: true }) &&
                          !session.IsServerOwned(column.Field.Id) &&
                          (!column.Field.IsSeparatelyControlled || session.GetAccess(objId).Field(column.Field.Id) is FieldAccess.ReadWrite);
            var interactable = default(Interactable);
            if (canEdit)
            {
                // The interactable id mixes the object and field so each editable cell keeps its
                // own interaction state, and parenting it to the row lets row-level checks see it.
                interactable = wrapper.GetInteractable(HashCode.Combine(1, objId, column.Field));
                interactable.SetParent(rowActable);
                interactable.OnHover();
            }
            using (cellNode.Enter())
            {
                if (hasError && selected)
                    GuiControls.DrawErrorTooltip(gui, fieldErrors);

                gui.SetClipRect(gui.CurrentNode.Rect);
                if (canEdit)
                    DrawFldTableCellEditor(gui, objId, column.Field, session, gridActable, interactable, column.SizeWeight == 0, EditContext);
                else
                {
                    // Display-only values wrap by word but are cut to a single line so the fixed
                    // row height is kept.
                    gui.SetWordWrap(WordWrap.WrapWord | WordWrap.Reflow);
                    gui.SetLineTruncation(new LineTruncation(1, LineTruncationMode.LastLine));
                    DrawFldTableCellValue(gui, objId, column.Field, session, usePreferredWidth: column.SizeWeight == 0);
                }
            }
        }

        // do headers
        using (gui.EnterDataScope("columns"))
        {
            // resizeStartColumnWidths is filled when a drag starts and read on later drag frames,
            // and columnPixelWidths is read by the resize code, so both come from gui.Storage in
            // this data scope rather than scratch memory.
            resizeStartColumnWidths = gui.Storage.GetArray<float>(colCount);
            columnPixelWidths = gui.Storage.GetArray<float>(colCount);
            var columnSizes = gui.Storage.Scratch.PushArray<Size>(1 + colCount);
            // Slot 0 is the corner column, fixed at RowHeight pixels; columnSizes2 holds the field
            // columns at offset 1 and is what the header and resize code write.
            columnSizes[0] = Size.Pixels(RowHeight);
            columnSizes2 = columnSizes.Slice(1, colCount);
            for (var i = 0; i < colCount; i++)
            {
                var col = columns[i];
                if (col.SizeWeight == 0)
                {
                    columnSizes2[i] = Size.Fit;
                    // Counted only on the first layout pass of a frame, so the freeze in
                    // DrawColHeader waits for whole frames, not passes.
                    if (gui.State.IsFirstPassThisFrame()) columns[i].FramesSinceSizeWeightWasFirstZero++;
                }
                else
                    columnSizes2[i] = Size.Expand(col.SizeWeight);
            }
            gridActable = gui.CurrentNode.GetInteractable().MakeFocusable().IgnorePropagation();
            // Clicking the grid takes keyboard focus only while its focus navigation scope is
            // active; arrow keys are handled only while the grid has focus.
            if (gridActable.OnClick(MouseButtons.Left) && gui.State.CurrentFocusNavigationScope.IsActive())
                gridActable.RequestFocus();
            if (gridActable.HasFocus())
            {
                if (gridActable.OnKeyDown(Key.Left)) MoveSelection(-1, 0);
                if (gridActable.OnKeyDown(Key.Right)) MoveSelection(1, 0);
                if (gridActable.OnKeyDown(Key.Up)) MoveSelection(0, -1);
                if (gridActable.OnKeyDown(Key.Down)) MoveSelection(0, 1);
            }

            // One header row plus one row per visible set entry, group headers included.
            table = gui.GetTableLayouter(set.VisibleCount + 1, columnSizes);
            columnLineX = gui.Storage.Scratch.PushArray<float>(colCount + 2);

            using (gui.Node().Name("grid-header").Width(Size.Expand()).Height(RowHeight).FlowX().Enter())
            {
                using (table.GetCellNode(0, 0).Height(Size.Expand()).ContentAlign(0.5f, 0.5f).Enter())
                {
                    // draw & record corner cell border
                    Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);
                    // Only the corner cell draws a left border, which closes the grid's outer left
                    // edge.
                    DrawTableCellGrid(gui, gui.CurrentNode, 0, 0, true, columns, columnSizes2, resizeStartColumnWidths, columnPixelWidths);
                    columnLineX[0] = gui.CurrentNode.Rect.Left;
                    columnLineX[1] = gui.CurrentNode.Rect.Right - lineWidth;
                }

                for (var i = 0; i < colCount; i++)
                    DrawColHeader(i, columns[i], columnSizes2[i]);
            }
            // do rows

            var scrollViewNode = gui.Node().Width(Size.Expand()).MaxHeight(Size.Expand());
            using var view = gui.EnterScrollView(scrollViewNode);
            var iterator = gui.GetClippedListIterator(set.VisibleCount);

            if (scrollToIndex >= 0)
            {
                var containerRect = iterator.Container.Rect;
                var scrollView = view.ScrollView;
                // Row index times RowHeight gives the row's offset in the list, so index 4 is 120
                // px down; the scroll view moves the least amount, with a 20 px margin, to bring
                // it into view.
                scrollView.ScrollLeastAmountToMakeRectVisible(new PgRect(containerRect.X, containerRect.Y + scrollToIndex * RowHeight, containerRect.Width, RowHeight), 20, 0);
            }

            var columnStartYs = float.NaN;
            var columnEndY = 0f;
            foreach (var (rowIdx, node) in iterator)
            {
                var row = set.RowAt(rowIdx);
                if (row.Kind == ObjectSetRowKind.GroupHeader)
                {
                    // A group header breaks the vertical column lines: the segment so far is drawn
                    // and a new one starts at the next object row.
                    DrawColumnLines(columnStartYs, columnEndY);
                    columnStartYs = float.NaN;
                    ObjectGrouping.DrawGroupHeader(gui, session, node, set, row);
                    continue;
                }

                var objId = row.ObjId;
                var errors = session.ErrorsOf(objId);

                using (node.Name("row").Width(Size.Expand()).Height(RowHeight).FlowX().Enter())
                {
                    // highlight selected
                    if (SelectedCell is { } selected &&
                        selected.ObjId == objId &&
                        selected.ColIdx is null)
                    {
                        // A whole-row selection is stroked two z-levels up and one pixel higher,
                        // so it sits above the row's own bottom line and the cells.
                        using var _ = gui.EnterStateScope();
                        gui.SetZIndex(gui.State.ZIndex + 2);
                        var selRect = gui.CurrentNode.Rect;
                        selRect.Top -= 1;
                        gui.DrawSdRect(selRect, 2).Stroke(Colors.Focus, 2);
                    }

                    // draw background
                    var interactable = gui.CurrentNode.GetInteractable();
                    var rowClicked = interactable.OnClick(MouseButtons.Left);
                    if (interactable.OnHover() || interactable.OnChildAny(Interactions.Focus))
                        Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);
                    // Any selection in this row, cell or whole row, also tints its background.
                    if (SelectedCell is { ObjId: var id } && id == objId)
                        Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);

                    var rect = gui.CurrentNode.Rect;
                    Drawing.DrawRect(gui, rect.Left, rect.Bottom - lineWidth, rect.Width, lineWidth, in Colors.GridLine);
                    if (float.IsNaN(columnStartYs)) columnStartYs = rect.Top;
                    columnEndY = rect.Bottom;
                    // The leading row-handle cell selects the whole row on click and also on
                    // context click, before opening the row menu.
                    using (table.GetCellNode(0, rowIdx + 1)
                        .Height(Size.Expand()).ContentAlign(0.5f, 0.5f).Enter())
                    {
                        var cellInteractable = gui.CurrentNode.GetInteractable();
                        if (cellInteractable.OnClick(MouseButtons.Left))
                        {
                            SelectedCell = new Cell { ObjId = objId, ColIdx = null };
                        }
                        if (cellInteractable.OnContextClick())
                        {
                            SelectedCell = new Cell { ObjId = objId, ColIdx = null };
                            OpenRowContextMenu(gui, objId);
                        }
                    }

                    for (var i = 0; i < colCount; i++)
                        DrawTableCell(i, rowIdx + 1, objId, columnSizes2[i], columns[i], interactable, rowClicked, errors);
                }
            }

            // Closes the last segment of vertical lines after the final object row.
            DrawColumnLines(columnStartYs, columnEndY);
        }
    }

    private static void PickReference(DbSession session, Guid objId, ReferenceField rfd)
    {
        var owner = session.GetObjFromGuid<RootEntity>(objId).OrThrow();
        ClientData.Run(UiText.PickEntity(rfd.Label), () => ClientData.EditReference(owner, rfd, null));
    }

    private static void OpenRowContextMenu(Gui gui, Guid objId) =>
        gui.OpenContextMenu(menu =>
            menu.ObjectCommands(CommandContext.Default, [objId]));

    private static void ToggleSort(ObjectSet set, Guid fieldId)
    {
        var query = set.Query;
        var sorts = query.Sorts;
        var idx = sorts.FindIndex(x => x.FieldId == fieldId);
        // Each header click cycles a field through ascending (added at the end of the sort list),
        // then descending, then removed; other fields' sorts keep their order.
        if (idx == -1)
            query.Sorts = sorts.Add(new QuerySort { FieldId = fieldId });
        else if (!sorts[idx].Descending)
            sorts[idx].Descending = true;
        else
            query.Sorts = sorts.Where((_, i) => i != idx).ToArray();
        set.QueryMightHaveChanged();
    }

    private void OpenColumnContextMenu(Gui gui, IField field, EntityDefinition type)
    {
        gui.OpenContextMenu(menu =>
        {
            // Removing filters by field instance; the change lasts until a different entity type
            // is drawn.
            menu.Add(UiText.RemoveColumn, Icons.Cross, () => Columns = Columns.Where(x => x.Field != field).ToArray());
            menu.Add(UiText.AddColumn, Icons.Plus, () => AddColumn(type));
        });
    }

    private void AddColumn(EntityDefinition type)
    {
        // Only fields not already shown, compared by id, are offered; the list is taken when the
        // menu item runs, before the picker opens.
        var options = type.GetAllFields().Where(x => !Columns.Select(y => y.Field.Id).Contains(x.Id)).ToArray();
        ClientData.Run(UiText.AddColumn, async () =>
        {
            var field = await ClientData.PickFromList(UiText.ChooseField, options, x => x.ToString(), x => x.TypeIcon);
            // A null pick means nothing was chosen; a new column starts with SizeWeight 0, so it
            // fits its content first.
            if (field is not null) Columns = [..Columns, new Column { Field = field }];
        });
    }

    private static LayoutNode GetTableCellWrapperNode(LayoutNode cellNode, Size columnSize)
    {
        // In fit mode the cell node's parent is the node that carries the measured size, so rects
        // and clicks are taken from it.
        return columnSize.Type == SizeMode.Fit ? cellNode.Parent : cellNode;
    }

    private static void DrawTableCellGrid(Gui gui, LayoutNode cellNode, int colIdx, int rowIdx, bool drawLeftBorder, Column[] columns, View<Size> columnSizes, View<float> resizeStartColumnWidths, View<float> columnPixelWidths)
    {
        const float minColumnWidth = MinColumnWidth;

        var rect = cellNode.Rect;
        var color = Colors.GridLine;
        // Each cell draws only its right and bottom edges; the left and top borders come from the
        // neighbouring cells, except on the outer edges below.
        Drawing.DrawRect(gui, rect.Right - lineWidth, rect.Top, lineWidth, rect.Height, in color);
        Drawing.DrawRect(gui, rect.Left, rect.Bottom - lineWidth, rect.Width, lineWidth, in color);
        // Header cells of field column 1 onward get a 10 px drag handle centred on their left
        // edge, which resizes the pair of columns on either side of it.
        if (rowIdx == 0 && colIdx != 0) // column resize
        {
            using (gui.Node().Width(10).Height(Size.Expand()).PositionRelativeTo(cellNode).SelfOffsetX(Offset.Percentage(-0.5f)).Enter())
            {
                gui.SetZIndex(gui.State.ZIndex + 10);
                var interactable = gui.CurrentNode.GetInteractable();
                var dragArgs = default(DragArgs);
                var dragging = interactable.OnDrag(ref dragArgs, MouseButtons.Left);
                if (interactable.OnHover() || interactable.IsDragging()) gui.SetCursor(PgCursor.EwResize);
                // On drag start every column is frozen to its measured pixel width (at least
                // MinColumnWidth) as an expand weight, so fit-mode columns stop tracking content
                // during the drag.
                if (interactable.OnDragStart(MouseButtons.Left))
                {
                    for (var i = 0; i < columns.Length; i++)
                    {
                        resizeStartColumnWidths[i] = Math.Max(columnPixelWidths[i], minColumnWidth);
                        columns[i].SizeWeight = resizeStartColumnWidths[i];
                        columnSizes[i] = Size.Expand(resizeStartColumnWidths[i]);
                    }
                }

                if (dragging)
                {
                    var colIdx1 = colIdx - 1;
                    var colIdx2 = colIdx;
                    // The pair's combined width stays constant. If the widths start at 100 and 60,
                    // the sum is 160 and the minimum is 40. A +50 drag clamps the left column from
                    // 150 to 120, leaving 40 for the right one. The minimum drops to half the sum
                    // when the pair is narrower than 80.
                    var combinedWidth = resizeStartColumnWidths[colIdx1] + resizeStartColumnWidths[colIdx2];
                    var colMinWidth = Math.Min(minColumnWidth, combinedWidth * 0.5f);
                    var col1Width = Math.Clamp(resizeStartColumnWidths[colIdx1] + dragArgs.AccumulatedDragDelta.X, colMinWidth, combinedWidth - colMinWidth);
                    var col2Width = combinedWidth - col1Width;
                    // All columns are reset to their start widths every drag frame, so only the
                    // dragged pair differs and the accumulated delta is applied from the start,
                    // not added frame by frame.
                    for (var i = 0; i < columns.Length; i++)
                    {
                        columns[i].SizeWeight = resizeStartColumnWidths[i];
                        columnSizes[i] = Size.Expand(resizeStartColumnWidths[i]);
                    }

                    columns[colIdx1].SizeWeight = col1Width;
                    columns[colIdx2].SizeWeight = col2Width;
                    columnSizes[colIdx1] = Size.Expand(col1Width);
                    columnSizes[colIdx2] = Size.Expand(col2Width);
                }
            }
        }

        if (drawLeftBorder)
            Drawing.DrawRect(gui, rect.Left, rect.Top, lineWidth, rect.Height, in color);
        if (rowIdx == 0)
            Drawing.DrawRect(gui, rect.Left, rect.Top, rect.Width, lineWidth, in color);
    }

    internal static void DrawFldTableCellValue(Gui gui, Guid objId, IField fld, DbSession session, bool usePreferredWidth)
    {
        // For separately controlled fields without access, a hidden chip replaces the value and
        // nothing else is drawn.
        if (fld.IsSeparatelyControlled)
        {
            var access = session.GetAccess(objId);
            if (access.Field(fld.Id) is FieldAccess.NoAccess)
            {
                NoAccessChip.Draw(gui, UiText.FieldHidden, UiText.FieldHiddenHint);
                return;
            }
        }

        if (fld is FieldDefinition fd)
        {
            // Field definitions are drawn by the UI registered for their field type; references
            // get pills; any other kind of field draws nothing.
            ClientData.Host.Widgets.FieldTypeUi(fd.FieldType).DrawTableCellValue(gui, session, objId, fd);
            return;
        }

        if (fld is ReferenceField rfd)
        {
            DrawReferenceCell(gui, objId, rfd, session, usePreferredWidth);
        }
    }

    private void DrawFldTableCellEditor(Gui gui, Guid objId, IField fld, DbSession session, Interactable tableInteractable, Interactable cellInteractable, bool usePreferredWidth, EditContext editContext)
    {
        // The data scope is keyed by object and field so that editor state kept by the gui for one
        // cell does not leak into another.
        using var _ = gui.EnterDataScope(HashCode.Combine(objId, fld.Id));
        switch (fld)
        {
            case FieldDefinition fd:
            {
                // One shared editor slot serves whichever field-definition cell is currently
                // editable.
                _cellEditor.Draw(gui, session, objId, fd, editContext);
                break;
            }

            case ReferenceField rfd:
            {
                if (rfd.RefType is RefType.SingleMandatory or RefType.SingleOptional)
                {
                    // Single references open the picker on Enter or a click.
                    // Multi-valued references are display only here.
                    if (tableInteractable.OnKeyDown(Key.Enter) || cellInteractable.OnClick(MouseButtons.Left))
                        PickReference(session, objId, rfd);
                }

                DrawReferenceCell(gui, objId, rfd, session, usePreferredWidth);
                break;
            }
        }
    }

    public struct Cell
    {
        /// <summary>
        /// Object id of the selected row; with no selection, MoveSelection uses an empty id in its
        /// place.
        /// </summary>
        public required Guid ObjId;
        public required int? ColIdx;
    }

    public struct Column
    {
        public IField Field;
        /// <summary>
        /// 0 means fit to content; otherwise it is used as the column's expand weight, set from a
        /// pixel width when frozen or resized.
        /// </summary>
        public float SizeWeight;
        /// <summary>
        /// Frames spent in fit mode, counted in Draw and reset when DrawColHeader freezes the
        /// width.
        /// </summary>
        public int FramesSinceSizeWeightWasFirstZero;
    }

    private static void DrawReferenceCell(Gui gui, Guid objId, ReferenceField rfd, DbSession session, bool usePreferredWidth)
    {
        if (rfd.RefType is RefType.SingleMandatory or RefType.SingleOptional)
        {
            // A single reference with no target draws an empty cell.
            if (session.GetSingleAsoValue(objId, rfd.Id) is not {} relTo) return;
            DrawObjPill(gui, session, relTo);
        }
        else
        {
            // Multi-valued
            using var _ = gui.Node().FlowX().Gap(3).ContentAlignY(0.5f).Enter();

            // The first pass collects display names of at most 10 items the user may see, in
            // order; not-allowed items are only counted, and items that are allowed but absent get
            // their absence text.
            var firstItems = session.GetAsoValues(objId, rfd.Id);
            var visibleNameCount = Math.Min(firstItems.Length, 10);
            var visibleNames = new string[visibleNameCount];
            var nVisibleValues = 0;
            var nHidden = 0;
            foreach (var fi in firstItems)
            {
                var result = session.LookupObj<RootEntity>(fi);
                if (result.Presence is ObjPresence.NotAllowed)
                {
                    nHidden++;
                    continue;
                }
                if (nVisibleValues >= visibleNames.Length) continue;
                visibleNames[nVisibleValues++] = result.Presence switch {
                    ObjPresence.Present => result.Value.DisplayName,
                    var x => ObjPresenceText.AbsentText(x),
                };
            }

            // Items the user may not see are left out of every count, so with 5 items of which 1
            // is not allowed, 4 can be shown.
            var totalCount = firstItems.Length - nHidden;

            var span = visibleNames.AsSpan(0, nVisibleValues);
            var rect = gui.CurrentNode.Parent.ComputeInnerRect();
            // A fit-mode column lets the row grow, so it simply shows 3 pills; otherwise as many
            // pills as fit the parent's inner width, with the same 3 px gap as this node.
            var chipCount = usePreferredWidth ? 3 : ComputeFittingPillCount(gui, rect.Width, 3, pillInnerXPadding, span, totalCount);

            var shownCount = 0;
            // The second pass draws pills in the same order and skips the same not-allowed items,
            // so it matches the names that were measured.
            foreach (var fi in firstItems)
            {
                if (shownCount >= chipCount) break;
                var result = session.LookupObj<RootEntity>(fi);
                if (result.Presence is ObjPresence.NotAllowed) continue;
                DrawObjPill(gui, session, fi);
                shownCount += 1;
            }

            // The rest are summarised in one extra pill; when chipCount is larger than the count,
            // for example 3 with only 1 item, the result is negative and no extra pill is drawn.
            var nHiddenItems = totalCount - chipCount;
            if (nHiddenItems > 0)
                DrawTextPill(gui, UiText.MoreCount(nHiddenItems));
        }
    }

    /// <summary>
    /// Returns how many leading items fit within availableWidth when each candidate count is
    /// followed by a pill showing how many items remain. A width of zero or less (not laid out yet)
    /// yields at least 3, and no items yield 0.
    /// </summary>
    private static int ComputeFittingPillCount(Gui gui, float availableWidth, float gap, float paddingX, ReadOnlySpan<string> firstNItems, int totalItemCount)
    {
        var maxIdx = totalItemCount;
        if (availableWidth <= 0) return Math.Max(maxIdx, 3);
        if (maxIdx == 0) return 0;

        var fittingChipCount = 0;
        var currWidth = 0f;
        // Candidate counts rise from 0; currWidth is the sum of the first chipCount pill widths,
        // and the gaps between them are added per candidate.
        for (var chipCount = 0; chipCount <= firstNItems.Length; chipCount++)
        {
            var chipsLeft = maxIdx - chipCount;
            var tentativeWidth = currWidth;
            if (chipCount > 1) tentativeWidth += gap * (chipCount - 1);
            // Gap plus the remainder pill, needed only while some items stay unshown.
            if (chipsLeft > 0)
            {
                if (chipCount > 0) tentativeWidth += gap;
                tentativeWidth += MeasureChipWidth(gui, UiText.MoreCount(chipsLeft), paddingX);
            }

            // A 0.1 px overshoot is rounding noise (the text estimate is not pixel-exact),
            // don't mistake it for a chip that does not fit.
            if (tentativeWidth - availableWidth > 0.1f) break;

            fittingChipCount = chipCount;
            // Past the last known item there is no further width to add, so the next candidate is
            // still measured from the same total or the loop ends.
            if (chipCount >= maxIdx || chipCount >= firstNItems.Length) continue;

            currWidth += MeasureChipWidth(gui, firstNItems[chipCount], paddingX);
        }

        return fittingChipCount;
    }

    private static float MeasureChipWidth(Gui gui, string text, float paddingX) =>
        gui.PrepareText(text, Vector2.Zero, float.MaxValue, ref gui.State.TextProperties).TextBounds.Width + paddingX * 2;

    private static void DrawObjPill(Gui gui, DbSession dbSession, Guid objId)
    {
        var obj = dbSession.LookupObj<RootEntity>(objId);
        // Objects the user may not see show a no-access chip instead of a pill.
        if (obj.Presence == ObjPresence.NotAllowed)
        {
            NoAccessChip.Draw(gui);
            return;
        }

        using var _ = gui.Node().Padding(pillInnerXPadding, 4).Enter();
        gui.DrawSdBackgroundRect(6).SolidColor(Colors.SuccessTint);

        // Allowed objects that are not present show the text for their absence state instead of a
        // name.
        if (obj.Presence == ObjPresence.Present)
        {
            gui.DrawText(obj.Value.DisplayName);
        }
        else
        {
            gui.DrawText(ObjPresenceText.AbsentText(obj.Presence));
        }
    }

    private static void DrawTextPill(Gui gui, string text)
    {
        using var _ = gui.Node().Padding(pillInnerXPadding, 4).Enter();
        gui.DrawSdBackgroundRect(6).SolidColor(Colors.SuccessTint);
        gui.DrawText(text);
    }
}
