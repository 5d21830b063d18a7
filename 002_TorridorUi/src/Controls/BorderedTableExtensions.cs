/*
 * Creates a BorderedTable whose per-column and per-row arrays are sized from the column sizes and
 * row count, with every row starting in the given border style.
 */
using System;
using RalnoNia;

namespace Torridor.Ui.Controls;

public static class BorderedTableExtensions
{
	public static BorderedTable GetBorderedTable(this Gui gui, int numRows, TableBorderStyle border,
		params ReadOnlySpan<Size> columnSizes)
	{
		using var _ = gui.EnterDataScope("bordered table");

		var table = new BorderedTable
		{
			Gui = gui,
			NumColumns = columnSizes.Length,
			NumRows = numRows,
			ColumnSizes = gui.Storage.Scratch.PushArray(columnSizes),
			RetainedContentWidth = gui.Storage.GetArray<float>(columnSizes.Length * numRows),
			ResolvedFitWidth = gui.Storage.Scratch.PushArrayZeroed<float>(columnSizes.Length),
			FitWidthIsResolved = gui.Storage.Scratch.PushArrayZeroed<byte>(columnSizes.Length),
			RowStyles = gui.Storage.Scratch.PushArray<TableBorderStyle>(numRows)
		};
		for (int i = 0; i < numRows; i++)
			table.RowStyles[i] = border;

		return table;
	}
}
