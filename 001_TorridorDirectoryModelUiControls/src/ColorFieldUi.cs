/*
 * Shows a colour field's stored value in a table cell as a small rounded swatch, vertically
 * centred, with no hex text and no editing.
 */
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.DirectoryModel.FieldTypes;
using Torridor.Ui;

namespace Torridor.DirectoryModel.Ui.Controls;

internal sealed class ColorFieldUi : IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, System.Guid objId, FieldDefinition field)
    {
        using var _ = gui.Node().Width(Size.Expand()).ContentAlignY(0.5f).Enter();
        using (gui.Node().Width(16f).Height(16f).Enter())
        {
            // The value is read again on every draw, so the swatch follows changes made elsewhere.
            gui.DrawSdBackgroundRect(4f).SolidColor((PgColor)ColorField.Read(session, objId, field.Id));
        }
    }
}
