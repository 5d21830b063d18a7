/*
 * Builds the "New" entries of a reference list's context menu, one entry in Group.NewGroup for
 * each type the field's other entity can create. A type with a primary name field and no other
 * mandatory field is created at once, linked to the owner and handed to inline name editing. Any
 * other type opens a creation dialog that carries the owner link in its CreationContext. Both
 * paths report the new object through context.OnCreated.
 */
using Torridor.BaseModel.Entities;
using Torridor.Client.Shared.Ui;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

internal class CreateObjectCommands : IListCommandProvider
{
    public IEnumerable<ContextMenuEntry> GetEntries(RootEntity owner, ReferenceField field,
        CommandContext context)
    {
        // GetEntries is an iterator, so the creatable types are read only when the menu enumerates
        // the entries.
        foreach (var created in field.OtherEntity.GetCreatableTypes())
        {
            var nameField = NameOnlyField(created);
            // A non-null name field selects inline creation with a plain title; otherwise the
            // entry gets the ellipsis title and creates the object through a dialog.
            if (nameField is not null)
                yield return new ContextMenuEntry
                {
                    Title = UiText.NewEntity(created.Label),
                    Icon = created.Icon ?? Icons.Plus,
                    Execute = () => CreateInline(owner, field, created, nameField, context),
                    Group = Group.NewGroup
                };
            else
                yield return new ContextMenuEntry
                {
                    Title = UiText.NewEntityEllipsis(created.Label),
                    Icon = created.Icon ?? Icons.Plus,
                    Execute = () => CreateWithDialog(owner, field, created, context),
                    Group = Group.NewGroup
                };
        }
    }

    /// <summary>
    /// Returns the primary name field when every other field from GetAllFieldDefinitions is
    /// optional. It returns null when the type has no primary name field or when any other field is
    /// mandatory; for example, a mandatory Name plus a mandatory Code gives null.
    /// </summary>
    private static FieldDefinition? NameOnlyField(EntityDefinition type)
    {
        var nameField = type.PrimaryNameField;
        if (nameField is null)
            return null;
        foreach (var field in type.GetAllFieldDefinitions())
            if (field.IsMandatory && field != nameField)
                return null;

        return nameField;
    }

    private static void CreateInline(RootEntity owner, ReferenceField field, EntityDefinition type,
        FieldDefinition nameField, CommandContext context)
    {
        var session = owner.DbSession;
        // The object is created and then linked to owner over the field, with field.OtherId naming
        // the opposite side, before it is resolved as an entity.
        var objId = session.CreateObj(type.Id);
        session.LinkAso(owner.ObjId, field.Id, objId, field.OtherId);
        // If the new id can't be resolved as a RootEntity, nothing is reported or edited, and the
        // created, linked object remains.
        if (!session.TryGetObjFromGuid<RootEntity>(objId, out var created))
            return;
        context.OnCreated?.Invoke(created);
        // The third argument is a callback that deletes the new object again; RequestInlineEdit
        // decides when to call it.
        context.RequestInlineEdit(created, nameField.Id, () => session.DeleteObj(objId));
    }

    private static void CreateWithDialog(RootEntity owner, ReferenceField field, EntityDefinition type,
        CommandContext context)
    {
        // A null result from PickCreateObject means no object came back, so OnCreated is skipped.
        ClientData.Run(UiText.NewEntity(type.Label), async () =>
        {
            var creationContext = new CreationContext();
            // Unlike the inline path, no link is made here; the owner session, the owner id and
            // the field are passed along in the CreationContext instead.
            creationContext.AddOwner(owner.DbSession, owner.ObjId, field);
            if (await ClientData.PickCreateObject(type, creationContext) is not { } created)
                return;
            context.OnCreated?.Invoke(created);
        });
    }
}
