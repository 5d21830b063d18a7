/*
 * Shows a boolean field in a table cell as an accent check icon when true, or a short grey dash
 * when false. The search filter is drawn with the shared boolean filter control.
 */
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

internal sealed class BooleanFieldUi : IFieldTypeUi
{
	public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
	{
		if (session.GetBooleanFldValue(objId, field.Id))
			Icons.DrawIcon(gui, Icons.Check, 14f, Colors.Accent);
		else
			using (gui.Node().Width(14f).Height(14f).Enter())
			{
				PgRect rect = gui.CurrentNode.Rect;
				// The 8 by 1.5 bar is centred in the 14 by 14 box: 3 + 8 + 3 = 14 across, and 6.25
				// + 0.75 = 7 is the vertical middle.
				gui.DrawSdRect(new PgRect(rect.X + 3f, rect.Y + 6.25f, 8f, 1.5f), 0.75f)
				   .SolidColor(Colors.TextDisabled);
			}
	}

	/// <summary>
	/// The cast throws InvalidCastException if the filter passed in is not a BooleanSearchFilter.
	/// </summary>
	public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter)
		=> SearchFilterControls.DrawBooleanFilter(gui, (BooleanSearchFilter)filter);
}
