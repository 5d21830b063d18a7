/*
 * Connects date fields to tables and search. Table cells show the stored date with a fixed day,
 * abbreviated month and four-digit year pattern. A cell editor reads the date each frame and
 * writes it back only when EditCell reports a committed result. The search filter draws a from/to
 * range of date inputs.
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

internal sealed class DateFieldUi : IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        DateTexts.DrawCellText(gui, session, "d MMM yyyy",
            DateTexts.ReadDate(session, objId, field.Id));
    }

    public ICellEditor CreateCellEditor(DbSession session, Guid objId, FieldDefinition field)
    {
        return new CellEditor(session, objId, field);
    }

    public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter)
    {
        // The cast throws InvalidCastException if the filter given for this field is not a
        // DateOnly range filter.
        return SearchFilterControls.DrawRangeFilter(gui, (RangeSearchFilter<DateOnly>)filter,
            (g, value) =>
                DateTexts.DrawFilterInput(g, value, DateTexts.Format, DateTexts.TryParse, 110f));
    }

    /// <summary>
    /// Edits a single table cell, keeping the session, object id and field that CreateCellEditor
    /// passed in.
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
            var value = DateTexts.ReadDate(_session, _objId, _field.Id);
            // The field is written only when EditCell returns true. Otherwise the stored date is
            // left as it is.
            if (DateTexts.EditCell(gui, editContext, value, DateTexts.Format, DateTexts.TryParse,
                    out var result))
                BuiltInValueAccessors.SetDateFldValue(_session, _objId, _field.Id, result);
        }
    }
}
