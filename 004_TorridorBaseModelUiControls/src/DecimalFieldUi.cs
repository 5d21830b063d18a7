/*
 * Shows decimal field values in table cells and draws a decimal range search filter.
 */
using System;
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

internal sealed class DecimalFieldUi : IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        // The decimal is formatted into a 32-char stack buffer, so drawing a cell allocates no
        // string. If TryFormat fails, charsWritten is 0 and the cell shows empty text.
        Span<char> dest = stackalloc char[32];
        BuiltInValueAccessors.GetDecimalFldValue(session, objId, field.Id)
            .TryFormat(dest, out var charsWritten);
        gui.DrawFrameText(session, dest[..charsWritten]);
    }

    public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter)
    {
        return SearchFilterControls.DrawRangeFilter(gui, (RangeSearchFilter<decimal>)filter,
            (g, value) => g.NumberField(value, Array.Empty<ValidationError>(), 80f, readOnly: false));
    }
}
