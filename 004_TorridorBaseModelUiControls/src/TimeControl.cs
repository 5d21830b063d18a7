/*
 * Shows and edits one object's time field as a parsed text field, redrawn each frame. The stored
 * time is formatted and parsed through the DateTexts helpers. A change is written back only when
 * the field parses and the widget is not read-only.
 */
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.BaseModel.Values;
using System;

namespace Torridor.BaseModel.Ui.Controls;

internal class TimeControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public TimeControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var value = DateTexts.ReadTime(_session, _objId, _field.Id);
        // The field is created with width 0 and then set to expand, so it takes the space the
        // layout gives it.
        var field = gui.ParsedField(value, DateTexts.Format, DateTexts.TryParse, context.Errors, 0f,
                readOnly: context.ReadOnly);
        field.LayoutNode.Width(Size.Expand());
        // The focus request does not depend on ReadOnly, so a read-only time field can still
        // receive tab focus.
        if (context.Focus) field.ValueInteractable.RequestFocus(FocusReason.TabNavigation);
        if (field.Changed && !context.ReadOnly)
            BuiltInValueAccessors.SetTimeFldValue(_session, _objId, _field.Id, field.Value);

        return WidgetResult.None;
    }
}
