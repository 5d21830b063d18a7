/*
 * Edits one date/time field of an object: the stored value is read as local time, shown read-only
 * or as a text box with a calendar button, and any edit is written back through the value
 * accessors. A typed edit and a popup pick can both be written in one frame, the popup's last.
 */
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>Editor for a date/time field, shown in local time and stored as UTC.</summary>
internal class DateTimeControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public DateTimeControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // An unset stored value arrives as null, so the box shows empty text.
        var value = DateTexts.Read(_session, _objId, _field.Id);
        if (context.ReadOnly)
        {
            GuiControls.ParsedField(gui, value, DateTexts.Format, DateTexts.TryParse, context.Errors, 200, true)
                .LayoutNode.Width(Size.Expand());
            return WidgetResult.None;
        }
        var input = DateTexts.DrawDateInput(gui, value, DateTexts.Format, DateTexts.TryParse, context.Errors);
        if (context.Focus)
        {
            input.Text.ValueInteractable.RequestFocus();
        }
        if (input.Text.Changed)
        {
            BuiltInValueAccessors.SetDateTimeFldValue(_session, _objId, _field.Id, input.Text.Value);
        }
        // The popup receives the value read before this frame's typed edit, so a popup pick
        // overwrites that edit.
        var (changed, newValue) = DateTexts.DrawDateTimePopup(gui, input, value);
        if (changed)
        {
            BuiltInValueAccessors.SetDateTimeFldValue(_session, _objId, _field.Id, newValue);
        }
        return WidgetResult.None;
    }
}
