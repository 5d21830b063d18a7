/*
 * Connects time fields to tables and search. Cells show the stored time as 24-hour hours:minutes.
 * A cell editor writes back only results that EditCell commits. The search filter draws a TimeOnly
 * from/to range with narrow inputs.
 */
using RalnoNia;
using System;
using Torridor.Data;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

internal sealed class TimeFieldUi : IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        // The "HH:mm" pattern means seconds and fractions are not shown in the cell.
        DateTexts.DrawCellText(gui, session, "HH:mm", DateTexts.ReadTime(session, objId, field.Id));
    }

    public ICellEditor CreateCellEditor(DbSession session, Guid objId, FieldDefinition field)
    {
        return new CellEditor(session, objId, field);
    }

    public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter)
    {
        // A filter that is not a TimeOnly range makes this cast throw.
        return SearchFilterControls.DrawRangeFilter(gui, (RangeSearchFilter<TimeOnly>)filter,
            (g, value) =>
                DateTexts.DrawFilterInput(g, value, DateTexts.Format, DateTexts.TryParse, 70f));
    }

    /// <summary>
    /// Keeps the cell's session, object id and field so that each Draw rereads the current stored
    /// time.
    /// </summary>
    private sealed class CellEditor : ICellEditor
    {
        private readonly DbSession _session;
        private readonly Guid _objId;
        private readonly FieldDefinition _field;

        public CellEditor(DbSession session, Guid objId, FieldDefinition field)
        {
            _session = session;
            _objId = objId;
            _field = field;
        }

        public void Draw(Gui gui, EditContext editContext)
        {
            var value = DateTexts.ReadTime(_session, _objId, _field.Id);
            // The setter runs only when EditCell returns true, so a cell that is not committed
            // leaves the stored time unchanged.
            if (DateTexts.EditCell(gui, editContext, value, DateTexts.Format, DateTexts.TryParse, out var result))
                BuiltInValueAccessors.SetTimeFldValue(_session, _objId, _field.Id, result);
        }
    }
}
