/*
 * Connects date-and-time fields to tables and search. Cells show the value as day, abbreviated
 * month, year and 24-hour hours:minutes. A cell editor reads the value each frame and stores it
 * through the date-time setter only when EditCell reports a result. The search filter is a
 * DateTime range.
 */
using RalnoNia;
using Torridor.Data;
using System;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

internal sealed class DateTimeFieldUi : IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        // HH is the 24-hour clock and mm is minutes, so seconds are not shown in the cell even if
        // they are stored.
        DateTexts.DrawCellText(gui, session, "d MMM yyyy HH:mm", DateTexts.Read(session, objId, field.Id));
    }

    public ICellEditor CreateCellEditor(DbSession session, Guid objId, FieldDefinition field)
    {
        return new CellEditor(session, objId, field);
    }

    public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter)
    {
        // Unlike the date and time filters, DrawFilterInput is passed as a method group here, with
        // no explicit width. A filter that is not a DateTime range makes the cast throw.
        return SearchFilterControls.DrawRangeFilter(gui, (RangeSearchFilter<DateTime>)filter, DateTexts.DrawFilterInput);
    }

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
            var value = DateTexts.Read(_session, _objId, _field.Id);
            // Nothing is written unless EditCell returns true and supplies the result.
            if (DateTexts.EditCell(gui, editContext, value, DateTexts.Format, DateTexts.TryParse, out var result))
            {
                BuiltInValueAccessors.SetDateTimeFldValue(_session, _objId, _field.Id, result);
            }
        }
	}
}
