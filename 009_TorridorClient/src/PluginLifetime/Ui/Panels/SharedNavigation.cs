using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// Mutations shared by the nav panel and explorer: navigation follows the unified
/// ordered-objref style, and an entry's children are a list in the entry.
internal static class SharedNavigation
{
    /// <summary>
    /// Key under which the navigation tree definition is looked up in the model collection.
    /// </summary>
    public const string TreeKey = "BaseModel::NavigationTree";

    public static TreeDefinition Tree(ModelCollection model) => model.GetByKey<TreeDefinition>(TreeKey);

    /// <summary>Adds an item under <paramref name="folder"/> (none = the last section,
    /// created when none — data first).</summary>
    public static async Task<NavigationEntry?> Add(ProjectScope projectScope, DbSession session, string name, string? icon,
        string? uri, Guid folder = default)
    {
        NavigationEntry section = default;
        // An empty folder means "put it in the last section"; the section is resolved before
        // inserting.
        if (folder == Guid.Empty)
        {
            // Bails out with null when the root's navigation entries could not be loaded, so no
            // section is picked from partial data.
            if (!await NavigationItems.Loaded(projectScope, session,
                    () => Siblings(session, Guid.Empty))) return null;
            // the LAST section, data first — a newly added section appends, so the last one
            // is the one just created rather than a load-order-dependent markdown folder
            folder = Siblings(session, Guid.Empty).Where(id => NavigationItems.IsFolder(session, id))
                .OrderBy(id => session.GetObjFromGuid<NavigationEntry>(id).Value.Position, StringComparer.Ordinal).LastOrDefault();
            // With no section at all, one is created first so the item always has a folder to land
            // in.
            if (folder == Guid.Empty && await AddSection(projectScope, session, UiText.NewSection) is { } created)
            {
                section = created;
                folder = section.ObjId;
            }
            // Still empty here only when section creation itself failed.
            if (folder == Guid.Empty) return null;
        }
        return await Insert(projectScope, session, name, icon ?? Icons.Default, uri, folder);
    }

    public static Task<NavigationEntry?> AddSection(ProjectScope projectScope, DbSession session, string name)
        => Insert(projectScope, session, name, Icons.Folder, null, Guid.Empty);

    public static Task<NavigationEntry?> AddFolder(ProjectScope projectScope, DbSession session, string name, Guid parentFolder)
        => Insert(projectScope, session, name, Icons.Folder, null, parentFolder);

    /// Root holds sections (folders only); sections hold items and nested folders.
    public static bool CanPlace(DbSession session, Guid parent, Guid child)
        => parent == BuiltInObjects.ProjectRoot ? child != Guid.Empty && NavigationItems.IsFolder(session, child) : true;

    private static async Task<NavigationEntry?> Insert(ProjectScope projectScope, DbSession session, string name, string icon,
        string? uri, Guid parent)
    {
        // Siblings must be loaded before the position is computed, or the new entry could collide
        // with positions not yet in memory.
        if (!await NavigationItems.Loaded(projectScope, session, () => Siblings(session, parent))) return null;
        var entry = new NavigationEntry(session);
        entry.Name = name;
        entry.Icon = icon;
        // Positions compare with ordinal string order (see Add), so the new entry sorts after
        // every current sibling.
        entry.Position = NavigationItems.PositionAfter(session, Siblings(session, parent));
        var item = entry;
        if (uri is not null) item.Uri = uri;
        // An empty parent means a root-level section, held in the project root's Navigation list.
        if (parent == Guid.Empty)
            session.GetObjFromGuid<ProjectRoot>(BuiltInObjects.ProjectRoot).Value.Navigation.Add(item);
        else
        {
            // Reuses the entry variable for the parent; item still holds the new entry that is
            // returned.
            entry = session.GetObjFromGuid<NavigationEntry>(parent).Value;
            entry.Children.Add(item);
        }
        return item;
    }

    public static void Remove(DbSession session, Guid objId) => Delete(session, objId, new HashSet<Guid>());

    /// <summary>
    /// The seen set stops a cycle or a shared child from being visited twice.
    /// </summary>
    private static void Delete(DbSession session, Guid objId, HashSet<Guid> seen)
    {
        if (!seen.Add(objId)) return;
        // freed subtrees — a direct delete would leave unreachable object files behind
        if (session.GetObjFromGuid<NavigationEntry>(objId) is { } entry)
            foreach (var child in entry.Children.Ids.ToArray())
                Delete(session, child, seen);
        // Children are deleted before their parent, depth first.
        session.DeleteObj(objId);
    }

    /// <summary>
    /// Returns an empty array when the root or folder is not found, so callers never get null.
    /// </summary>
    private static Guid[] Siblings(DbSession session, Guid folder)
        => folder == Guid.Empty
            ? session.GetObjFromGuid<ProjectRoot>(BuiltInObjects.ProjectRoot)?.Navigation.Ids.ToArray() ?? []
            : session.GetObjFromGuid<NavigationEntry>(folder)?.Children.Ids.ToArray() ?? [];
}
