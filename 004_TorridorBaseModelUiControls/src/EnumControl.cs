/*
 * Edits one object's enum field with a dropdown of the field's options. Each Draw gets the
 * EnumField from the field definition and reads the stored option id. It shows that id only if it
 * still matches an option, and writes the chosen option id back. A "none" choice is offered only
 * when the field is not mandatory.
 */
using RalnoNia;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.BaseModel.Values;
using System;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel.FieldTypes;

namespace Torridor.BaseModel.Ui.Controls;

internal class EnumControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public EnumControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // Both casts throw if the widget was set up with a field that is not an enum
        // FieldDefinition.
        var enumField = (EnumField)((FieldDefinition)_field).FieldTypeInstance;
        // Temporary arena allocations made while drawing this frame are released when the scope is
        // disposed at the end of Draw.
        using var scope = _session.Arena.Scope();
        var value = BuiltInValueAccessors.GetEnumFldValue(_session, _objId, _field.Id);
        var control = gui.DropDown(new EnumOptionSource(_field, enumField, false),
                enumField.GetOptionIdxFromId(value) >= 0 ? value : Guid.Empty,
                new GuiControls.DropDownOptions { AllowNone = !((FieldDefinition)_field).IsMandatory, MinWidth = 0, Readonly = context.ReadOnly});
        control.LayoutNode.Width(Size.Expand());
        if (control.Changed && !context.ReadOnly)
            BuiltInValueAccessors.SetEnumFldValue(_session, _objId, _field.Id, control.Value);
        return WidgetResult.None;
    }
}
