/*
 * Shows and edits one object's date field as a per-frame widget. Each Draw reads the stored date.
 * In read-only mode it shows only a read-only parsed text field. Otherwise it shows a typed date
 * input with a date popup beside it, and either one writes the date back to the session.
 */
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using System;
using Torridor.BaseModel.Values;

namespace Torridor.BaseModel.Ui.Controls;

internal class DateControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public DateControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var value = DateTexts.ReadDate(_session, _objId, _field.Id);
        // The read-only branch returns early, so the writes below never run without an edit check
        // of their own.
        if (context.ReadOnly)
        {
            gui.ParsedField(value, DateTexts.Format, DateTexts.TryParse, context.Errors,
                    readOnly: true)
                .LayoutNode.Width(Size.Expand());
            return WidgetResult.None;
        }

        var dateInput = DateTexts.DrawDateInput(gui, value, DateTexts.Format, DateTexts.TryParse, context.Errors);
        if (context.Focus) dateInput.Text.ValueInteractable.RequestFocus(FocusReason.TabNavigation);
        // The popup's write comes after this one, so if both report a change in the same frame,
        // the popup's date is the one stored.
        if (dateInput.Text.Changed) BuiltInValueAccessors.SetDateFldValue(_session, _objId, _field.Id, dateInput.Text.Value);

        // The popup is drawn against the same input and gets the value read at the top of Draw,
        // not a value typed in this frame.
        var (popupChanged, popupValue) = DateTexts.DrawDatePopup(gui, dateInput, value);
        if (popupChanged)
            BuiltInValueAccessors.SetDateFldValue(_session, _objId, _field.Id, popupValue);

        return WidgetResult.None;
    }
}
