using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// How a type-reference field is shown in the table: as the label of the
/// referenced entity definition.
/// </summary>
sealed class TypeRefFieldUi : IFieldTypeUi
{
    /// <inheritdoc/>
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        // The field stores the entity definition id as text; text that is not a Guid, or an id not
        // in the model, leaves the cell empty.
        if (Guid.TryParse(BuiltInValueAccessors.GetStringFldValueForFrame(session, objId, field.Id), out var id) &&
            session.ModelCollection.TryGetById(id, out EntityDefinition def))
            gui.DrawText(def.Label);
    }
}
