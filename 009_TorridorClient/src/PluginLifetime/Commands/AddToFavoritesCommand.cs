/*
 * Adds one selected object to the project's favorites, passing its display name, its definition's
 * icon and an object URI built from its id. Availability depends on the selection count and on
 * whether the session may create Favorite objects.
 */
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// Adds the selected object to the favorites. Stays visible but greyed
/// out when the user may not create <c>Favorite</c> objects.
/// </summary>
internal class AddToFavoritesCommand : IContextCommand<RootEntity> {
    private ProjectScope projectScope;

    public AddToFavoritesCommand(ProjectScope projectScope) {
        this.projectScope = projectScope;
    }

    /// <inheritdoc />
    public Data.Availability IsAvailable(RootEntity[] entities, CommandContext context) {
        // Any count other than one, including zero, hides the entry; Execute reads only
        // entities[0].
        if (entities.Length != 1) {
            return Data.Availability.Hidden;
        }
        // The permission check runs after the count check, so a multi-selection stays hidden
        // rather than greyed out.
        if (!BaseModel.Access.CanCreate(projectScope.Session, Favorite.TypId)) {
            return Data.Availability.GreyedOut(UiText.NotAllowedToAddFavorites);
        }
        return Data.Availability.Visible;
    }

    public Task Execute(RootEntity[] entities, CommandContext context) {
        var entity = entities[0];
        return Ui.Panels.Favorites.Add(
            projectScope,
            entity.DisplayName,
            entity.GetEntityDefinition().Icon,
            Ui.Panels.PanelUri.ObjectUri(entity.ObjId));
    }

    public string GetTitle() => UiText.AddToFavorites;
    public string? IconName => "Bookmark";
}
