using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal static class Favorites
{
    //
    // Tree.
    //

    public const string TreeKey = "BaseModel::FavoriteTree";

    /// <summary>
    /// Favorites shares its folder test with the other navigation items.
    /// </summary>
    public static bool IsFolder(DbSession session, Guid objId)
    {
        return NavigationItems.IsFolder(session, objId);
    }

    //
    // Creation.
    //

    /// <summary>
    /// Creates a favorite in the <paramref name="folder"/>, or at the top level
    /// of the current user's list for <see cref="Guid.Empty"/>. It lands after
    /// its siblings.
    /// <para>
    /// Returns null when the navigation items have not been loaded.
    /// </para>
    /// </summary>
    public static async Task<Favorite?> Add(ProjectScope projectScope,
        string name, string icon, string? uri, Guid folder = default)
    {
        var session = projectScope.Session;
        // Positions are only computed once the siblings are loaded; otherwise null is returned and
        // nothing is created.
        if (!await NavigationItems.Loaded(projectScope, session,
                () => Siblings(session, folder)))
        {
            return null;
        }

        var favorite = new Favorite(session);
        favorite.Name = name;
        // A null icon falls back to the default icon.
        favorite.Icon = icon ?? Icons.Default;
        // PositionAfter places the new item after the current siblings, so it is added last in its
        // folder.
        favorite.Position = NavigationItems.PositionAfter(session,
            Siblings(session, folder));
        if (uri != null)
            favorite.Uri = uri;

        if (folder == Guid.Empty)
        {
            CurrentUser.GetCurrentUser(session).Favorites.Add(favorite);
        }
        else
        {
            // The folder is looked up by Guid; a non-empty id is expected to refer to an existing
            // Favorite.
            session.GetObjFromGuid<Favorite>(folder)!.Value.Children.Add(favorite);
        }

        // Saved right away so the new favorite is written without waiting for the autosave
        // interval.
        projectScope.Autosaver.SaveNow();
        return favorite;
    }

    public static Task<Favorite?> AddFolder(ProjectScope projectScope,
        Guid parentFolder = default)
    {
        return Add(projectScope, UiText.NewFolder, Icons.Folder,
            null, parentFolder);
    }

    //
    // Deletion.
    //

    /// <summary>
    /// Removes a favorite. Deleting a folder deletes everything it holds, since
    /// those favorites can no longer be reached once it is gone.
    /// </summary>
    public static void Remove(ProjectScope projectScope, Guid objId)
    {
        // A fresh set is made for each removal, so ids visited in an earlier call do not block
        // this one.
        Delete(projectScope.Session, objId, new HashSet<Guid>());
        projectScope.Autosaver.SaveNow();
    }

    private static void Delete(DbSession session, Guid objId,
        HashSet<Guid> seen)
    {
        // An id that was already visited is skipped, so cycles end.
        if (!seen.Add(objId))
            return;

        if (session.GetObjFromGuid<Favorite>(objId) is { } favorite)
        {
            // The child ids are copied before recursing, because each delete may change the
            // collection being read.
            foreach (var childId in favorite.Children.Ids.ToArray())
            {
                Delete(session, childId, seen);
            }
        }

        // Children are deleted before their parent; an id that is not a Favorite is still deleted,
        // but without any descent.
        session.DeleteObj(objId);
    }

    //
    // Navigation.
    //

    /// <summary>
    /// The tree definition of the favorites.
    /// </summary>
    public static TreeDefinition? Tree(ModelCollection model) =>
        model.GetByKey<TreeDefinition>(TreeKey);

    /// <summary>
    /// The elements that live in a folder, or of the current user for
    /// <see cref="Guid.Empty"/>.
    /// </summary>
    private static Guid[] Siblings(DbSession session, Guid folder)
    {
        // An unknown folder id yields an empty array, so a new item in it takes the first
        // position.
        return folder == Guid.Empty
            ? CurrentUser.GetCurrentUser(session).Favorites.Ids.ToArray()
            : session.GetObjFromGuid<Favorite>(folder)?.Children.Ids.ToArray()
                ?? [];
    }
}
