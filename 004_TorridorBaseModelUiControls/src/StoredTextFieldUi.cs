using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// How a field's stored text is shown in the table, as-is: query JSON, a
/// layout, a card layout, a link and a setting value all look the same.
/// </summary>
abstract class StoredTextFieldUi : IFieldTypeUi
{
    /// <inheritdoc/>
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        // The stored text is drawn unparsed, so every subclass shows the same raw string whatever
        // its field type means.
        GuiControls.DrawFrameText(gui, session, BuiltInValueAccessors.GetStringFldValueForFrame(session, objId, field.Id));
    }
}

/// <inheritdoc cref="StoredTextFieldUi"/>
sealed class QueryFieldUi : StoredTextFieldUi;

/// <inheritdoc cref="StoredTextFieldUi"/>
sealed class LayoutFieldUi : StoredTextFieldUi;

/// <inheritdoc cref="StoredTextFieldUi"/>
sealed class CardLayoutFieldUi : StoredTextFieldUi;

/// <inheritdoc cref="StoredTextFieldUi"/>
sealed class LinkFieldUi : StoredTextFieldUi;

/// <inheritdoc cref="StoredTextFieldUi"/>
sealed class SettingValueFieldUi : StoredTextFieldUi;
