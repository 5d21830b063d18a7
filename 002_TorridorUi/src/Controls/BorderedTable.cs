/*
 * Lays out table cells whose borders are filled rects painted inside the cell's padding, with the
 * border style set per row. A cell gets outer edges on the first and last column and row, but
 * interior lines only on its right and bottom, so each shared edge is drawn once. A FitContent
 * column gets a pixel width: the widest content width retained for its cells, plus each cell's own
 * side borders. Every fit cell records its content width for this. Callers enter a row with
 * EnterRow, then each of its cells with EnterCell.
 */
using System;
using RalnoNia;

namespace Torridor.Ui.Controls;

public struct TableBorderStyle
{
    public float Width;
    public PgColor Color;
    public bool Outer;
    public bool BetweenColumns;
    public bool BetweenRows;

    /// <summary>
    /// Zero width, so DefaultSidesFor returns no sides and cells get no border padding.
    /// </summary>
    public static TableBorderStyle None => default;

    public static TableBorderStyle Grid(float width = 1f) => new()
    {
        Width = width,
        Color = Colors.GridLine,
        Outer = true,
        BetweenColumns = true,
        BetweenRows = true,
    };

    /// <summary>
    /// The same as Grid but without BetweenColumns, so the only vertical lines are the outer ones.
    /// </summary>
    public static TableBorderStyle Rows(float width = 1f) => new()
    {
        Width = width,
        Color = Colors.GridLine,
        Outer = true,
        BetweenRows = true,
    };
}

public struct BorderedTable
{
    public Gui Gui;
    public int NumColumns;
    public int NumRows;
    public View<Size> ColumnSizes;
    public View<TableBorderStyle> RowStyles;
    /// <summary>
    /// Indexed as row * NumColumns + column. It holds the inner content width of each FitContent
    /// cell.
    /// </summary>
    public View<float> RetainedContentWidth;
    public View<float> ResolvedFitWidth;
    /// <summary>
    /// One flag per column: a nonzero value means ResolvedFitWidth[column] is already computed and
    /// is returned as it is.
    /// </summary>
    public View<byte> FitWidthIsResolved;

    /// <summary>
    /// Ref-returning accessor for a row.
    /// </summary>
    public ref TableBorderStyle RowStyle(int row) => ref RowStyles[row];

    /// <summary>
    /// Default border sides of a cell, taken from its row's style.
    /// </summary>
    public BorderSides DefaultSidesFor(int column, int row)
    {
        var style = RowStyles[row];
        var sides = BorderSides.None;
        if (style.Width <= 0f)
            return sides;

        if (style.Outer && column == 0)
            sides |= BorderSides.Left;
        if (style.Outer && row == 0)
            sides |= BorderSides.Top;
        // A left side is set only on column 0, so an interior boundary is drawn only as the left
        // cell's right border. With three Grid columns: column 0 gets Left and Right, while
        // columns 1 and 2 get Right only.
        if (column == NumColumns - 1 ? style.Outer : style.BetweenColumns)
            sides |= BorderSides.Right;
        if (row == NumRows - 1 ? style.Outer : style.BetweenRows)
            sides |= BorderSides.Bottom;

        return sides;
    }

    /// <summary>
    /// The total horizontal width of vertical borders belonging to a cell by default.
    /// </summary>
    public float HorizontalBorderWidthOf(int column, int row)
    {
        // For a Grid row of width 1, column 0 has Left and Right, so it sums to 2. Any other
        // column sums to 1.
        var sides = DefaultSidesFor(column, row);
        float sum = 0;
        if (sides.HasFlag(BorderSides.Left))
            sum += RowStyles[row].Width;
        if (sides.HasFlag(BorderSides.Right))
            sum += RowStyles[row].Width;
        return sum;
    }

    public EnteredLayoutNodeScope EnterRow() =>
        Gui.Node().Width(Size.Expand()).FlowX().Enter();

    public EnteredLayoutNodeScope EnterCell(int column, int row)
    {
        return EnterCell(column, row, DefaultSidesFor(column, row), RowStyles[row].Color);
    }

    public EnteredLayoutNodeScope EnterCell(int column, int row, BorderSides sides)
    {
        return EnterCell(column, row, sides, RowStyles[row].Color);
    }

    public EnteredLayoutNodeScope EnterCell(int column, int row, BorderSides sides, PgColor color)
    {
        var columnSize = ColumnSizes[column];
        // FitContent columns get a fixed pixel width from ResolveFitWidth. Other size modes are
        // passed through unchanged.
        bool fitWidth = columnSize.Type == SizeMode.FitContent;

        float borderWidth = RowStyles[row].Width;
        var node = Gui.Node()
            .Width(fitWidth ? Size.Pixels(ResolveFitWidth(column)) : columnSize);

        // Each border side becomes padding of its own width, so the content sits inside the strips
        // that DrawBorders paints along the node's edges.
        if (sides.HasFlag(BorderSides.Left))
            node.PaddingLeft(borderWidth);
        if (sides.HasFlag(BorderSides.Top))
            node.PaddingTop(borderWidth);
        if (sides.HasFlag(BorderSides.Right))
            node.PaddingRight(borderWidth);
        if (sides.HasFlag(BorderSides.Bottom))
            node.PaddingBottom(borderWidth);

        LayoutNode inner;
        using (node.Enter())
        {
            DrawBorders(node.Rect, sides, borderWidth, color);
            // A fit cell leaves its inner node unsized so it takes its content's width. Other
            // cells stretch the inner node to fill the column.
            inner = fitWidth ? Gui.Node() : Gui.Node().Width(Size.Expand());
        }

        // The width the cell's content took is what the column fits to from then on.
        if (fitWidth)
            RetainedContentWidth[row * NumColumns + column] = inner.Rect.Width;

        return inner.Enter();
    }

    private float ResolveFitWidth(int column)
    {
        // This function could run multiple times; the result is cached per column.
        if (FitWidthIsResolved[column] != 0)
            return ResolvedFitWidth[column];

        // The widest retained width in this column over all rows, counted including the cell's own borders.
        float resolved = 0f;
        for (int row = 0; row < NumRows; row++)
        {
            // Example: widths 40 and 55 retained in column 0 of a width-1 Grid become 42 and 57,
            // so the column resolves to 57.
            var width = RetainedContentWidth[row * NumColumns + column] + HorizontalBorderWidthOf(column, row);
            resolved = Math.Max(resolved, width);
        }

        ResolvedFitWidth[column] = resolved;
        FitWidthIsResolved[column] = 1;
        return resolved;
    }

    /// <summary>
    /// Each strip runs the full length of its edge, so where two sides meet, the strips overlap in
    /// the corner.
    /// </summary>
    private void DrawBorders(PgRect rect, BorderSides sides, float width, PgColor color)
    {
        if (sides.HasFlag(BorderSides.Left))
            Gui.DrawRect(rect.Left, rect.Top, width, rect.Height, color);
        if (sides.HasFlag(BorderSides.Right))
            Gui.DrawRect(rect.Right - width, rect.Top, width, rect.Height, color);
        if (sides.HasFlag(BorderSides.Top))
            Gui.DrawRect(rect.Left, rect.Top, rect.Width, width, color);
        if (sides.HasFlag(BorderSides.Bottom))
            Gui.DrawRect(rect.Left, rect.Bottom - width, rect.Width, width, color);
    }
}
