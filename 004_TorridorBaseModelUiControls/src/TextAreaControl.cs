/*
 * Draws one object's string field as a multiline input that reads the value on every draw and
 * writes each change back immediately.
 */
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Editable lines of a string field: a multiline text area that is at least as
/// tall as the available height and never lower than 28.
/// </summary>
class TextAreaControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public TextAreaControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    /// <inheritdoc/>
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // The minimum height is the larger of the available height and 28: an available height of
        // 10 gives 28, and 200 gives 200. Validation errors from the context are shown on the
        // input.
        var area = gui.TextInput(BuiltInValueAccessors.GetStringFldValue(_session, _objId, _field.Id), context.Errors,
            new TextInputOptions
            {
                Multiline = true,
                MinHeight = MathF.Max(context.AvailableHeight, 28),
                Readonly = context.ReadOnly,
            });
        area.LayoutNode.MinWidth(0);

        if (context.Focus)
            area.ValueInteractable.RequestFocus();

        // The write is guarded by ReadOnly as well as by the input's own Readonly option.
        if (area.Changed && !context.ReadOnly)
            BuiltInValueAccessors.SetStringFldValue(_session, _objId, _field.Id, area.Value);

        area.LayoutNode.Width(Size.Expand());
        return WidgetResult.None;
    }
}
