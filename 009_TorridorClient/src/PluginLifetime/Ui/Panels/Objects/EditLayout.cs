using RalnoNia.Memory;
using Torridor.BaseModel.Widgets;
using System.Runtime.InteropServices;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

// The placement of a container's layout blocks on a cell grid, edited in place.
internal class EditLayout
{
    // Container width to column count, widest first.
    private static readonly float[] MinWidths = new float[] { 900, 450, 0 };

    public EditLayout(LayoutData data)
    {
        // Stays at least 1, so `FreeSpot` and `Position` always have a column to work with.
        Columns = Math.Max(data.Columns, 1);
        // The list from `data` is kept as is, not copied, so edits here show through `data.Blocks`
        // and through every `ToData` result.
        _blocks = data.Blocks;
        // The version part starts at -1 while `_version` starts at 0, so the first `Plan` call can
        // never match this key and always builds a plan.
        _planKey = (Guid.Empty, 0, 0, -1);
    }

    // The column count for a container width.
    public static int ColumnsFor(float width)
    {
        for (var i = 0; i < LayoutData.ColumnCounts.Length; i++)
        {
            // `MinWidths` runs in step with `ColumnCounts`, widest first, so the first threshold
            // the width reaches gives the largest count that fits. For example, 600 fails 900 and
            // passes 450, which gives the second count.
            if (width >= MinWidths[i])
            {
                return LayoutData.ColumnCounts[i];
            }
        }

        // Reached only when the width is below every threshold, such as a negative width. It then
        // falls back to the narrowest count.
        return LayoutData.ColumnCounts[^1];
    }

    public int Columns;
    private List<LayoutBlock> _blocks;
    private int _version;

    private LayoutPlan? _plan;
    // The drag's target and the version it was planned on, so `Plan` rebuilds
    // only when either changes.
    private (Guid, int, int, int) _planKey;

    // Bumped on every change to the blocks.
    public int Version => _version;

    // Replaces the blocks and marks them changed.
    public List<LayoutBlock> Blocks
    {
        get => _blocks;
        set
        {
            _blocks = value;
            _version++;
        }
    }

    // The blocks and column count, for storage and styling.
    public LayoutData ToData() => new() { Columns = Columns, Blocks = _blocks };

    // The blocks flowed onto `columns`: back to back across the narrower width.
    public static LayoutData Reflow(IEnumerable<LayoutBlock> blocks, int columns)
    {
        var layout = new EditLayout(new LayoutData { Columns = columns });
        // Blocks are fed in reading order so that they keep their relative order when packed into
        // fewer columns.
        foreach (var b in blocks.OrderBy(x => x.Row).ThenBy(x => x.Column))
        {
            // A block wider than the grid is trimmed to fit it.
            layout.AutoInsert(b.Id, Math.Min(b.Width, columns), b.Height, b.LayoutControl, b.CanGrow);
        }

        return layout.ToData();
    }

    // The layout for a container `columns` wide: the variant for that count,
    // else the next wider one reflowed onto it. With no variants, the
    // generated ones stand in.
    public static LayoutData Variant(List<LayoutData> variants, List<LayoutData> generated, int columns)
    {
        if (variants.Count == 0 && generated.Count > 0)
        {
            // Passing an empty generated list means the generated variants are searched as if they
            // were the real ones, and this branch cannot run again.
            return Variant(generated, [], columns);
        }

        foreach (var data in variants)
        {
            if (data.Columns == columns)
            {
                return data;
            }
        }

        var index = Array.IndexOf(LayoutData.ColumnCounts, columns);
        // Counts are listed widest first, so `index - 1` is the next wider count. Each recursion
        // moves one step wider, so it stops at the widest. For example, if no variant matches the
        // last count, the middle one is derived first, possibly from the widest, and then
        // reflowed.
        if (index >= 0 && index - 1 >= 0)
        {
            return Reflow(Variant(variants, generated, LayoutData.ColumnCounts[index - 1]).Blocks, columns);
        }

        if (generated.Count > 0)
        {
            return Variant(generated, [], columns);
        }

        // Reached for a count that is not in `ColumnCounts`, or for the widest count when it has
        // no variant. The widest stored variant is then reflowed.
        return variants.Count > 0
            ? Reflow(variants.MaxBy(x => x.Columns)!.Blocks, columns)
            : new LayoutData { Columns = columns };
    }

    // Adopts a plan's blocks as the layout.
    public void Commit(LayoutPlan plan)
    {
        // Copied, so later edits here do not change the plan that was passed in.
        _blocks = plan.Blocks.ToList();
        _version++;
    }

    // How tall the occupied part of the grid is, in rows.
    public int RowCount()
    {
        var rows = 0;
        foreach (var b in _blocks)
        {
            rows = Math.Max(rows, b.Row + b.Height);
        }

        return rows;
    }

    // The block's index, or -1 when there is none.
    public int IndexOfBlock(Guid id) =>
        _blocks.FindIndex(x => x.Id == id);

    // Swaps what the block shows and whether it may grow, keeping its size and
    // place.
    public void ReplaceControl(Guid id, LayoutControl newControl, bool canGrow)
    {
        var index = IndexOfBlock(id);
        if (index == -1)
        {
            return;
        }

        _blocks[index] = _blocks[index] with { LayoutControl = newControl, CanGrow = canGrow };
        _version++;
    }

    // Swaps the opaque data under the control, keeping its size, place,
    // and type.
    public void SetControlData(Guid id, string data)
    {
        var index = IndexOfBlock(id);
        if (index == -1)
        {
            return;
        }

        var blk = _blocks[index];
        _blocks[index] = blk with { LayoutControl = blk.LayoutControl with { ControlData = data } };
        _version++;
    }

    // Sets whether the block may grow, keeping everything else.
    public void SetCanGrow(Guid id, bool canGrow)
    {
        var index = IndexOfBlock(id);
        if (index == -1)
        {
            return;
        }

        _blocks[index] = _blocks[index] with { CanGrow = canGrow };
        _version++;
    }

    // Places the block at the first free spot, growing the grid downward if
    // needed; ignored when its size does not fit the grid.
    public void AutoInsert(Guid id, int width, int height, LayoutControl layoutControl, bool canGrow = false)
    {
        if (width <= 0 || height <= 0 || width > Columns)
        {
            return;
        }

        var (row, column) = FreeSpot(width, height);
        _blocks.Add(new LayoutBlock
        {
            Id = id,
            Width = width,
            Height = height,
            LayoutControl = layoutControl,
            Row = row,
            Column = column,
            CanGrow = canGrow
        });
        _version++;
    }

    // The first empty spot big enough for the given size, row by row.
    public (int Row, int Column) FreeSpot(int width, int height)
    {
        for (var row = 0; ; row++)
        {
            // Precondition: `width <= Columns`, which `AutoInsert` checks. Otherwise no column is
            // tried and the row loop never ends. With a valid width it always ends, because there
            // are finitely many blocks and rows below all of them are free.
            for (var column = 0; column <= Columns - width; column++)
            {
                if (!AnyItemOverlaps(row, column, width, height))
                {
                    return (row, column);
                }
            }
        }
    }

    // Whether any block overlaps the given cell rectangle.
    private bool AnyItemOverlaps(int row, int column, int width, int height)
    {
        foreach (var b in _blocks)
        {
            if (OverlapsRect(row, column, width, height, b.Row, b.Column, b.Width, b.Height))
            {
                return true;
            }
        }

        return false;
    }

    // The grid that placing the block at (row, column) leads to, or null where
    // the other blocks cannot be rearranged around it. Reuses the last plan
    // while the target and the blocks are unchanged.
    public LayoutPlan? Plan(LayoutBlock dragged, int row, int column)
    {
        // `_version` is part of the key, so any change to the blocks forces a rebuild even for the
        // same target.
        var key = (dragged.Id, row, column, _version);
        if (_planKey == key)
        {
            return _plan;
        }

        _planKey = key;
        var index = IndexOfBlock(dragged.Id);
        // A dragged block that is not on the grid yet is a new drop. Otherwise the stored copy is
        // used, with its current size.
        return _plan = index == -1
            ? BuildDropPlan(dragged, row, column)
            : BuildBlockPlan(_blocks[index], row, column);
    }

    // The range of rows and columns where a block of the given size still
    // touches the origin's cells.
    private (int FirstRow, int LastRow, int FirstColumn, int LastColumn) PlacementBounds(int originRow, int originColumn, int originWidth, int originHeight, int width, int height) =>
        (Math.Max(0, originRow - height + 1), originRow + originHeight - 1,
            Math.Max(0, originColumn - width + 1), Math.Min(Columns - width, originColumn + originWidth - 1));

    // Whether the block with `id` is among `moved`, compared by id.
    private static bool Moves(Guid id, ReadOnlySpan<LayoutBlock> moved)
    {
        foreach (var m in moved)
        {
            if (m.Id == id)
            {
                return true;
            }
        }

        return false;
    }

    // The blocks rearranged around a moved group: the ones it overlaps are
    // placed as near `vacated` as they fit, or the result is null where one
    // fits nowhere. `dragged` is where the dragged block lands.
    private LayoutPlan? Rearrange(ReadOnlySpan<LayoutBlock> moved, LayoutBlock vacated, LayoutBlock dragged)
    {
        var blocks = new List<LayoutBlock>(_blocks.Count);
        var gone = new List<LayoutBlock>();
        foreach (var k in _blocks)
        {
            if (Moves(k.Id, moved))
            {
                continue;
            }

            if (OverlapsAny(k, moved))
            {
                gone.Add(k);
            }
            else
            {
                blocks.Add(k);
            }
        }

        // The moved group goes in before the displaced blocks are placed, so none of them can land
        // on it.
        foreach (var g in moved)
        {
            blocks.Add(g);
        }

        // Displaced blocks are placed in list order, and each one avoids those placed before it.
        // If any block finds no spot, the whole plan is dropped and the grid is left as it was.
        foreach (var k in gone)
        {
            if (!TryPlaceInside(k, vacated, CollectionsMarshal.AsSpan(blocks), out var placed))
            {
                return null;
            }

            blocks.Add(placed);
        }

        return new LayoutPlan(blocks, dragged);
    }

    // Whether the block intersects any block of `moved`.
    private static bool OverlapsAny(LayoutBlock block, ReadOnlySpan<LayoutBlock> moved)
    {
        foreach (var m in moved)
        {
            if (Overlaps(block, m))
            {
                return true;
            }
        }

        return false;
    }

    // The plan for moving an existing block to (row, column).
    private LayoutPlan? BuildBlockPlan(LayoutBlock block, int row, int column)
    {
        var placed = Position(block, row, column);
        // This is a one-element span over the local `placed`. It stays valid only for this call,
        // which is all `Rearrange` needs.
        return Rearrange(MemoryMarshal.CreateReadOnlySpan(ref placed, 1), block, placed);
    }

    // The plan for dropping a new block at (row, column): it lands there, and
    // each existing block, in reading order, is pushed below whatever it
    // overlaps.
    private LayoutPlan BuildDropPlan(LayoutBlock incoming, int row, int column)
    {
        // A block wider than the grid is trimmed to it.
        incoming.Width = Math.Min(incoming.Width, Columns);
        var placed = Position(incoming, row, column);
        var blocks = new List<LayoutBlock>(_blocks.Count + 1) { placed };
        foreach (var b in _blocks.OrderBy(x => x.Row).ThenBy(x => x.Column))
        {
            // Pushed just below each block it overlaps, checking again from
            // the start after every push.
            var target = b;
            // Setting `i` to -1 restarts the scan after a push, because the new row may now
            // overlap a block that was checked earlier. Rows only increase, so the scan ends.
            for (var i = 0; i < blocks.Count; i++)
            {
                if (Overlaps(target, blocks[i]))
                {
                    target.Row = blocks[i].Row + blocks[i].Height;
                    i = -1;
                }
            }

            blocks.Add(target);
        }

        return new LayoutPlan(blocks, placed);
    }

    // A seam at (row, column) where a row could be opened: the row must be a
    // block boundary, and the seam spans the open cells to either side. True
    // when some block at or below it would move.
    public bool SeamAt(int row, int column, out Seam seam)
    {
        seam = default;
        if (row < 0 || row >= RowCount() || column < 0 || column >= Columns)
        {
            return false;
        }

        // Row 0 needs no boundary check, since the grid's top edge is always a seam.
        if (row > 0 && !IsBoundary(row))
        {
            return false;
        }

        if (!IsOpenBoundary(row, column))
        {
            return false;
        }

        var left = column;
        // A seam widens only across cells that are free or where a block starts. A block that
        // straddles the row stops it.
        while (left > 0 && IsOpenBoundary(row, left - 1))
        {
            left--;
        }

        var right = column;
        while (right + 1 < Columns && IsOpenBoundary(row, right + 1))
        {
            right++;
        }

        seam = new Seam(row, left, right - left + 1);
        foreach (var b in _blocks)
        {
            if (b.Row >= row && SharesColumns(b.Column, b.Width, seam.Column, seam.Width))
            {
                return true;
            }
        }

        return false;
    }

    // A run of free cells at (row, column) that could be collapsed: true when
    // some block below it would move up and none would land on another.
    public bool GapAt(ScratchArena scratch, int row, int column, out Gap gap)
    {
        gap = default;
        if (row < 0 || row >= RowCount() || column < 0 || column >= Columns)
        {
            return false;
        }

        if (Occupied(row, column, out _))
        {
            return false;
        }

        var left = column;
        while (left > 0 && !Occupied(row, left - 1, out _))
        {
            left--;
        }

        var right = column;
        while (right + 1 < Columns && !Occupied(row, right + 1, out _))
        {
            right++;
        }

        gap = new Gap(row, left, right - left + 1);

        Flags(scratch, out var moving, out var landed);
        // `Landing` returns -1 for a move past the top edge, so `== 0` refuses both that and a
        // collision.
        return Seed(moving, gap.Row, gap.Column, gap.Width, below: true) > 0 &&
               Landing(moving, -1, landed) == 0;
    }

    // Whether a block starts or ends at `row`.
    private bool IsBoundary(int row)
    {
        foreach (var b in _blocks)
        {
            if (b.Row == row || b.Row + b.Height == row)
            {
                return true;
            }
        }

        return false;
    }

    // Whether the cell at (row, column) is free or holds a block starting at
    // `row`.
    private bool IsOpenBoundary(int row, int column) =>
        !Occupied(row, column, out var top) || top == row;

    // Whether any block covers the cell, and the top of the one covering it.
    private bool Occupied(int row, int column, out int top)
    {
        foreach (var b in _blocks)
        {
            if (b.Row <= row && row < b.Row + b.Height &&
                b.Column <= column && column < b.Column + b.Width)
            {
                top = b.Row;
                return true;
            }
        }

        top = 0;
        return false;
    }

    // Opens a row across the seam: the blocks at or below it move down as a
    // group and every block one of them would land on moves down with them, so
    // none is left covering another.
    public void InsertRow(ScratchArena scratch, Seam seam)
    {
        Flags(scratch, out var moving, out var landed);
        Seed(moving, seam.Row, seam.Column, seam.Width, below: false);
        // Blocks that would be landed on join the moving group, and the check repeats until no new
        // block is hit. Flags are only ever added, so the loop ends.
        while (Landing(moving, +1, landed) > 0)
        {
            for (var i = 0; i < moving.Length; i++)
            {
                moving[i] |= landed[i];
            }
        }

        Shift(moving, +1);
    }

    // Collapses the gap's row: the blocks below it in the gap's columns move up
    // one. Refused, leaving the blocks as they are, when one would land on a
    // block that stays or pass the top edge.
    public bool RemoveRow(ScratchArena scratch, Gap gap)
    {
        Flags(scratch, out var moving, out var landed);
        Seed(moving, gap.Row, gap.Column, gap.Width, below: true);
        // The `!= 0` check covers both refusals: -1 for passing the top edge and a positive count
        // for a collision.
        if (Landing(moving, -1, landed) != 0)
        {
            return false;
        }

        Shift(moving, -1);
        return true;
    }

    // The two per-block flag spans a move uses, borrowed from the arena.
    private void Flags(ScratchArena scratch, out Span<bool> moving, out Span<bool> landed)
    {
        // Both spans are sized to the block count at this moment and indexed in step with
        // `_blocks`. No block may be added or removed before `Shift` runs, and the spans last only
        // as long as the arena's current scope.
        moving = scratch.PushArray<bool>(_blocks.Count).AsSpan();
        landed = scratch.PushArray<bool>(_blocks.Count).AsSpan();
    }

    // Sorts the blocks into reading order.
    public void SortReadingOrder()
    {
        _blocks.Sort((a, b) => a.Row != b.Row ? a.Row.CompareTo(b.Row) : a.Column.CompareTo(b.Column));
    }

    // Flags the blocks that take part in a move of the span `column, width`:
    // those starting below `row`, or at or below it unless `below`, whose
    // columns meet the span. Returns how many.
    private int Seed(Span<bool> moving, int row, int column, int width, bool below)
    {
        moving.Clear();
        var count = 0;
        for (var i = 0; i < _blocks.Count; i++)
        {
            var b = _blocks[i];
            if (below ? b.Row > row : b.Row >= row)
            {
                if (SharesColumns(b.Column, b.Width, column, width))
                {
                    moving[i] = true;
                    count++;
                }
            }
        }

        return count;
    }

    // Flags in `landed` every unflagged block that a flagged block would
    // overlap once moved one row in `direction`, and returns how many; -1 when
    // a moved block would pass the top edge.
    private int Landing(ReadOnlySpan<bool> moving, int direction, Span<bool> landed)
    {
        landed.Clear();
        var count = 0;
        for (var i = 0; i < _blocks.Count; i++)
        {
            if (!moving[i])
            {
                continue;
            }

            var b = _blocks[i];
            // `b` is a copy, so this trial move does not touch the stored block.
            b.Row += direction;
            if (b.Row < 0)
            {
                return -1;
            }

            for (var j = 0; j < _blocks.Count; j++)
            {
                if (!moving[j] && !landed[j] && Overlaps(b, _blocks[j]))
                {
                    landed[j] = true;
                    count++;
                }
            }
        }

        return count;
    }

    // Applies the move above.
    private void Shift(ReadOnlySpan<bool> moving, int direction)
    {
        for (var i = 0; i < _blocks.Count; i++)
        {
            if (moving[i])
            {
                // Blocks are values in the list, so each one is copied out, moved and written
                // back.
                var block = _blocks[i];
                block.Row += direction;
                _blocks[i] = block;
            }
        }

        _version++;
    }

    // Moves the edges in `edges` toward (column, row), the cell under the
    // pointer. Where the new extent overlaps another block, the moved edges
    // step back toward the block's old extent until it fits. `resized`
    // receives the block with the new extent; the result is whether it
    // changed. Does not touch the blocks.
    public bool Resize(Guid id, Edges edges, int column, int row, out LayoutBlock resized)
    {
        resized = default;
        foreach (var b in _blocks)
        {
            if (b.Id == id)
            {
                resized = b;
            }
        }

        if (resized.Id != id)
        {
            return false;
        }

        var (left, top, right, bottom) = DraggedEdges(edges, resized.Row, resized.Column, resized.Width, resized.Height, column, row);

        for (; ; )
        {
            var block = resized with { Column = left, Row = top, Width = right - left, Height = bottom - top };
            // Blocks with the same id are skipped, so the block's old extent never counts against
            // it.
            if (!Overlaps(block, CollectionsMarshal.AsSpan(_blocks)))
            {
                var changed = block.Column != resized.Column || block.Row != resized.Row ||
                              block.Width != resized.Width || block.Height != resized.Height;
                resized = block;
                return changed;
            }

            // Edges step back in a fixed order: left, right, top, bottom. Each retreat is one cell
            // toward the old extent. Once all four are back at the old extent, the loop gives up
            // and the method returns false.
            if (left < resized.Column)
            {
                left++;
            }
            else if (right > resized.Column + resized.Width)
            {
                right--;
            }
            else if (top < resized.Row)
            {
                top++;
            }
            else if (bottom > resized.Row + resized.Height)
            {
                bottom--;
            }
            else
            {
                break;
            }
        }

        return false;
    }

    // Replaces the stored copy of a block with an edited one.
    public void Apply(LayoutBlock block)
    {
        for (var i = 0; i < _blocks.Count; i++)
        {
            if (_blocks[i].Id == block.Id)
            {
                _blocks[i] = block;
                _version++;
                break;
            }
        }
    }

    // Where the resized block's edges land: each dragged edge follows the
    // pointer, kept at least a cell from the opposite edge.
    private (int Left, int Top, int Right, int Bottom) DraggedEdges(Edges edges, int row, int column, int width, int height, int toColumn, int toRow)
    {
        var left = column;
        var top = row;
        var right = column + width;
        var bottom = row + height;

        if (edges.HasFlag(Edges.Left))
        {
            left = Math.Clamp(toColumn, 0, right - 1);
        }

        if (edges.HasFlag(Edges.Right))
        {
            // The lower bound uses the original column, not the new left edge.
            right = Math.Clamp(toColumn, column + 1, Columns);
        }

        if (edges.HasFlag(Edges.Top))
        {
            top = Math.Clamp(toRow, 0, bottom - 1);
        }

        if (edges.HasFlag(Edges.Bottom))
        {
            // There is no upper bound, because the grid grows downward as needed.
            bottom = Math.Max(row + 1, toRow);
        }

        return (left, top, right, bottom);
    }

    // Whether an item's column span meets the span column..column + width.
    private static bool SharesColumns(int itemColumn, int itemWidth, int column, int width) =>
        itemColumn < column + width && column < itemColumn + itemWidth;

    // Staying inside the grid horizontally; rows grow as needed.
    private LayoutBlock Position(LayoutBlock block, int row, int column)
    {
        block.Row = Math.Max(0, row);
        // Precondition: `block.Width <= Columns`. Otherwise the upper bound falls below 0.
        block.Column = Math.Clamp(column, 0, Columns - block.Width);
        return block;
    }

    // The overlap-free spot nearest `origin` for `block` among those that
    // still touch the origin's cells — see `PlacementBounds`.
    private bool TryPlaceInside(LayoutBlock block, LayoutBlock origin, ReadOnlySpan<LayoutBlock> world,
        out LayoutBlock placed)
    {
        var (firstRow, lastRow, firstColumn, lastColumn) =
            PlacementBounds(origin.Row, origin.Column, origin.Width, origin.Height, block.Width, block.Height);

        placed = default;
        var nearest = int.MaxValue;
        for (var i = firstRow; i <= lastRow; i++)
        {
            for (var j = firstColumn; j <= lastColumn; j++)
            {
                var distance = Math.Abs(i - origin.Row) + Math.Abs(j - origin.Column);
                // The strict comparison keeps the first spot found at a given distance. The scan
                // runs row by row, left to right, so ties go to the upper, then the left spot.
                if (distance >= nearest)
                {
                    continue;
                }

                var candidate = block;
                candidate.Row = i;
                candidate.Column = j;
                if (!Overlaps(candidate, world))
                {
                    placed = candidate;
                    nearest = distance;
                }
            }
        }

        // `nearest` is still at its start value only when no spot in the range fit.
        return nearest != int.MaxValue;
    }

    // Whether the block shares a cell with any other block.
    private static bool Overlaps(LayoutBlock block, ReadOnlySpan<LayoutBlock> others)
    {
        foreach (var o in others)
        {
            if (o.Id != block.Id && Overlaps(block, o))
            {
                return true;
            }
        }

        return false;
    }

    // Whether two rectangles of cells intersect.
    private static bool Overlaps(LayoutBlock a, LayoutBlock b) =>
        OverlapsRect(a.Row, a.Column, a.Width, a.Height, b.Row, b.Column, b.Width, b.Height);

    // Whether two cell rectangles intersect.
    private static bool OverlapsRect(int aRow, int aColumn, int aWidth, int aHeight, int bRow, int bColumn, int bWidth, int bHeight) =>
        aColumn < bColumn + bWidth && bColumn < aColumn + aWidth &&
        aRow < bRow + bHeight && bRow < aRow + aHeight;

    // Removes a block from the grid.
    public void RemoveLayoutBlock(Guid id)
    {
        var index = IndexOfBlock(id);
        if (index == -1)
        {
            return;
        }

        // This changes the order of the later blocks' indices, so index-based flag spans from an
        // earlier `Flags` call no longer line up.
        _blocks.RemoveAt(index);
        _version++;
    }
}
