using RalnoNia;

namespace Torridor.Ui.Controls;

/// <summary>
/// Lays cells out in columns that line up from row to row: each row is a node that flows in x,
/// and each cell takes its column's size. A Fit column is as wide as its widest cell was last
/// pass, so its cell sits in a column-wide node (its parent) and only wraps its content.
/// </summary>
public unsafe struct TableLayouter
{
    public Gui Gui;
    public int RowCount;
    public View<Size> ColumnSizes;
    /// <summary>The widest cell of each column: last pass's, then this pass's so far.</summary>
    View<float> lastWidths, widths;

    public TableLayouter(Gui gui, int rowCount, View<Size> columnSizes)
    {
        Gui = gui;
        RowCount = rowCount;
        ColumnSizes = columnSizes;
        ref int pass = ref gui.Storage.GetInt(-1);
        var stored = gui.Storage.GetArray<float>(2 * columnSizes.Count);
        lastWidths = stored.Slice(0, columnSizes.Count);
        widths = stored.Slice(columnSizes.Count, columnSizes.Count);
        // The widths measured over a pass are those the next pass lays out with.
        if (pass != (int)gui.State.CompletedPassCount)
        {
            pass = (int)gui.State.CompletedPassCount;
            widths.AsSpan().CopyTo(lastWidths.AsSpan());
            widths.AsSpan().Clear();
        }
    }

    /// <summary>The node of a cell in the current row node.</summary>
    public LayoutNode GetCellNode(int column, int row)
    {
        var size = ColumnSizes[column];
        if (size.Type != SizeMode.Fit)
            return Gui.Node().Width(size);
        var cell = Gui.Node().Width(Size.Fit).MinWidth(Size.Pixels(lastWidths[column])).AppendNode();
        widths[column] = MathF.Max(widths[column], cell.Rect.Width);
        return cell;
    }
}

public static class TableLayouterExtensions
{
    public static TableLayouter GetTableLayouter(this Gui gui, int rowCount, View<Size> columnSizes) => new(gui, rowCount, columnSizes);
}
