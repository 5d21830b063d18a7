/*
 * Stores a choice of entity type in a string field as the type's Guid text. Each Draw parses the
 * stored text and looks the Guid up in the session's model. The dropdown lists the model's entity
 * definitions without links, and a choice writes the picked definition's id back as text.
 */
using System;
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.BaseModel.Values;

namespace Torridor.BaseModel.Ui.Controls;

internal class EntityTypeControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public EntityTypeControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var model = _session.ModelCollection;
        // If the stored text is not a Guid, or no EntityDefinition has that id, the dropdown shows
        // no selection.
        var currentValue = Guid.TryParse(BuiltInValueAccessors.GetStringFldValue(_session, _objId, _field.Id),
            out var g) && model.TryGetById(g, out EntityDefinition? ptr)
            ? ptr
            : null;
        var selection = gui.DropDown(
            new EntityDropDownSource(model.EntityDefinitionsWithoutLinks.AsSpan()), currentValue,
            new GuiControls.DropDownOptions { HasIcons = true, Readonly = context.ReadOnly });
        // A change to a null selection writes nothing, so the stored text is kept.
        if (selection.Changed && !context.ReadOnly)
            if (selection.Value is { } entity)
                BuiltInValueAccessors.SetStringFldValue(_session, _objId, _field.Id, entity.Id.ToString());

        return WidgetResult.None;
    }
}
