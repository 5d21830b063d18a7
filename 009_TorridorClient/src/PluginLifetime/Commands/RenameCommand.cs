using System.Threading.Tasks;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// <para>Renames an object by editing its primary name field in place, rather than through a
/// dialog: the object's row becomes editable where it stands.</para>
/// </summary>
internal class RenameCommand : IContextCommand<RootEntity>
{
    public string GetTitle() => UiText.Rename;

    public string IconName => "Edit";

    /// <summary>The answer depends on the place the menu opened in, not on the object alone.</summary>
    public bool CacheableAvailability => false;

    public Availability IsAvailable(RootEntity[] objs, CommandContext context)
    {
        // Only for a single selection whose primary name field isn't server-owned, in a view that
        // edits the name where it stands.
        if (objs.Length != 1 || context.OnInlineEdit is null)
            return Availability.Hidden;
        // Read from the entity definition, so every object of the same type offers or hides rename
        // together, unless its session owns the field on the server.
        var nameField = objs[0].GetEntityDefinition().PrimaryNameField;
        if (nameField is null || objs[0].DbSession.IsServerOwned(nameField.Id))
            return Availability.Hidden;
        return Availability.Visible;
    }

    public Task Execute(RootEntity[] objs, CommandContext context)
    {
        var obj = objs[0];
        var nameField = obj.GetEntityDefinition().PrimaryNameField;
        // Checked again because Execute can be reached without IsAvailable having run first.
        if (nameField is null)
            return Task.CompletedTask;

        // The callback puts the previous name back.
        var previous = obj.DbSession.GetStringFldValue(obj.ObjId, nameField.Id);
        context.RequestInlineEdit(obj, nameField.Id,
            () => obj.DbSession.SetStringFldValue(obj.ObjId, nameField.Id, previous));
        return Task.CompletedTask;
    }
}
