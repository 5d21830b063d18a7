using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// How a string list field is shown in the table: as chips.
/// </summary>
sealed class StringListFieldUi : IFieldTypeUi
{
    /// <inheritdoc/>
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        using var scope = gui.Node(Size.Expand()).FlowX().Gap(4).ContentAlignY(0.5f).Enter();
        // Chips here are drawn without a remove button, so the table cell stays read-only.
        foreach (var item in BuiltInValueAccessors.GetStringListFldValueForFrame(session, objId, field.Id))
            ChipBox.Chip(gui, item, false);
    }
}
