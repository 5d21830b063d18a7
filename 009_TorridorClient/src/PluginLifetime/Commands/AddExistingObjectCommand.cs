using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.Data.Model;
using Torridor.Ui;
using Host = Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// Provides the "add an existing object" entries for the menu of a reference
/// list. One entry per type the sibling entity can host.
/// </summary>
internal class AddExistingObjectCommand : IListCommandProvider {
    /// <inheritdoc />
    public IEnumerable<ContextMenuEntry> GetEntries(RootEntity owner, ReferenceField field, CommandContext context) {
        // Yields one entry per type the other side of the reference can create; an empty list
        // yields no entries.
        return field.OtherEntity.GetCreatableTypes()
            .Select(created => new ContextMenuEntry {
                Title = UiText.AddEntityEllipsis(created.Label),
                Icon = created.Icon ?? Icons.Plus,
                Execute = () => Host.ClientData.Run(UiText.AddEntity(created.Label), () => AddExisting(owner, field, created)),
                Group = Group.AddGroup,
            });
    }

    /// <summary>
    /// Edits the reference field with objects of the chosen type.
    /// </summary>
    private static Task AddExisting(RootEntity owner, ReferenceField field, EntityDefinition type) {
        // Only the type is passed here; choosing the actual objects happens inside EditReference.
        return Host.ClientData.EditReference(owner, field, type);
    }
}
