/*
 * Draws one object's string field as a single-line input, reading the value on every draw and
 * writing each change back; only the setup is kept.
 */
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Editable text of a string field, written to the database on change.
/// </summary>
class TextControl : IWidget
{
    private WidgetSetup setup;

    public TextControl(WidgetSetup setup)
    {
        this.setup = setup;
    }

    /// <inheritdoc/>
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var result = gui.TextInput(BuiltInValueAccessors.GetStringFldValue(setup.Session, setup.ObjId, setup.Field.Id),
            context.Errors, new TextInputOptions { Readonly = context.ReadOnly });
        if (context.Focus)
            result.ValueInteractable.RequestFocus();
        // Because of this guard, read-only mode never writes, even if the input reports a change.
        if (result.Changed && !context.ReadOnly)
            BuiltInValueAccessors.SetStringFldValue(setup.Session, setup.ObjId, setup.Field.Id, result.Value);
        result.LayoutNode.Width(Size.Expand()).MinWidth(0);

        return WidgetResult.None;
    }
}
