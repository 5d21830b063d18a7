/*
 * Shows and edits one object's decimal field as a number input, redrawn each frame. The input is
 * filled from the stored decimal. A change is written back only when the widget is not read-only.
 */
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.BaseModel.Values;
using System;

namespace Torridor.BaseModel.Ui.Controls;

internal class DecimalControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public DecimalControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var field = gui.NumberField(BuiltInValueAccessors.GetDecimalFldValue(_session, _objId, _field.Id), 
            context.Errors, readOnly: context.ReadOnly);
        // MinWidth(0) lets the layout shrink the field below its natural width.
        field.LayoutNode.MinWidth(0);
        
        // Focus is requested even in read-only mode, so tab navigation can still land on the
        // field.
        if (context.Focus) field.ValueInteractable.RequestFocus(FocusReason.TabNavigation);
        if (field.Changed && !context.ReadOnly)
            BuiltInValueAccessors.SetDecimalFldValue(_session, _objId, _field.Id, field.Value);

        return WidgetResult.None;
    }
}
