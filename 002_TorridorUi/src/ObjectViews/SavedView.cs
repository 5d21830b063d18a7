using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.BaseModel.Routes;
using Torridor.BaseModel.Entities;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// An object view's save state. <see cref="ViewId"/> is the saved <see cref="View"/> once one exists; the
/// disposition is derived from comparing the touched query to the saved encoding.
/// </summary>
internal sealed class SavedView(View.KindEnum kind)
{
    /// <summary>The saved <see cref="View"/> this block hydrates, or null until it is saved.</summary>
    public Guid? ViewId;

    // The last reading of the saved View's query and of the block's title. Both change only on a
    // client-data apply or a query change, so neither is recomputed per frame.
    private string? _savedQuery;
    /// <summary>
    /// -1 never matches a session version, so the first Draw always reads the saved query.
    /// </summary>
    private int _savedQueryVersion = -1;
    private string? _title;
    private int _titleVersion;
    private string? _titleQueryKey;
    private Guid? _titleViewId;

    // The route for the title link, rebuilt per frame otherwise; the same not-per-frame rationale as the
    // title above.
    private string? _uri;
    private string? _uriQueryKey;
    private Guid? _uriViewId;

    /// <summary>Draws the disposition for <paramref name="set"/>'s query against the saved View.</summary>
    public void Draw(Gui gui, DbSession session, EntityDefinition entity, ObjectSet set)
    {
        gui.SetTextColor(Colors.TextSecondary);
        // With no ViewId the lookup counts as Missing, so an unsaved block offers Save View.
        var saved = ViewId is { } id ? session.LookupObj<View>(id) : new(ObjPresence.Missing, default!);
        if (saved.Presence == ObjPresence.Loading)
        {
            // While the saved View is loading, nothing is drawn, so the save controls do not
            // flicker in.
            return;
        }

        if (saved.Presence is ObjPresence.Temporary or ObjPresence.Missing)
        {
            if (GuiControls.IconButtonText(gui, Icons.Bookmark, UiText.SaveView))
            {
                ClientData.Run(UiText.SaveView, () => SaveAs(session, entity, set));
            }

            return;
        }

        var view = saved.Value;
        // Within one replica version the saved View cannot change, so its query is re-read only after an
        // apply.
        if (_savedQueryVersion != session.Version)
        {
            _savedQueryVersion = session.Version;
            _savedQuery = view.Query;
        }

        // The working query's key is compared as a string with the saved encoding; when they are
        // equal there is nothing to save or revert.
        if (set.QueryKey == _savedQuery)
        {
            return;
        }

        gui.SetTextColor(Colors.TextHint);
        gui.DrawText(UiText.Modified);
        gui.SetTextColor(Colors.TextSecondary);
        if (GuiControls.IconButtonText(gui, Icons.Undo, UiText.Revert))
        {
            // The saved query's keys materialize fresh, so they become the working set's current keys.
            if (ObjectQuery.TryDecode(view.Query) is { } decoded)
            {
                set.Query.CopyFrom(decoded);
                set.QueryMightHaveChanged();
            }
        }

        if (GuiControls.IconButtonText(gui, Icons.Success, UiText.Save))
        {
            // Saving writes the current key into the View; from the next apply on, the key matches
            // and the Modified marker goes away.
            view.Query = set.QueryKey;
            ClientData.TrySave();
        }
    }

    /// <summary>Saves the query as a new View under a name the user gives; a blank name cancels.</summary>
    private async Task SaveAs(DbSession session, EntityDefinition entity, ObjectSet set)
    {
        var viewName = await ClientData.Host.GiveText(
            UiText.ViewName, UiText.EntityPlural(entity.Label));
        // Null, empty or whitespace-only names cancel the save, and no View is created.
        if (string.IsNullOrWhiteSpace(viewName))
        {
            return;
        }

        ViewId = new View(session)
        {
            Name = viewName,
            Kind = kind,
            Query = set.Query.Encode(),
        }.ObjId;
        ClientData.TrySave();
    }

    /// <summary>
    /// The block's display name: the saved View's name once saved, else the tree's or the reference field's
    /// label, else <paramref name="entityTitle"/> filled with the listed entity.
    /// </summary>
    public string Title(DbSession session, ObjectSet set, Text entityTitle)
    {
        // A View edit within the version is keyed too: the saved name changes the stored string while the
        // query key does not, and the block carries no cross-render signal for one.
        if (_title == null || _titleVersion != session.Version
            || !ReferenceEquals(_titleQueryKey, set.QueryKey) || _titleViewId != ViewId)
        {
            _titleVersion = session.Version;
            _titleQueryKey = set.QueryKey;
            _titleViewId = ViewId;
            _title = ComputeTitle(session, set.Query, entityTitle);
        }

        return _title;
    }

    private string ComputeTitle(DbSession session, ObjectQuery query, Text entityTitle)
    {
        if (ViewId is { } viewId)
        {
            var saved = session.LookupObj<View>(viewId);
            // A ViewId whose View is missing or still loading falls through to the tree, field or
            // entity title.
            if (saved.Presence == ObjPresence.Present)
            {
                return saved.Value.Name;
            }
        }

        var collection = session.ModelCollection;
        if (query.TreeId is { } treeId && collection.TryGetById<TreeDefinition>(treeId, out var tree))
        {
            return tree.Label;
        }

        // Only a query with exactly one source that is an association gets the field's label.
        if (query.Sources is [AssocSource { FieldId: var fieldId }]
            && collection.TryGetById<ReferenceField>(fieldId, out var field))
        {
            return field.Label;
        }

        return entityTitle.With(
            "entity", ObjectSet.ListedEntity(collection, query).Label);
    }

    /// <summary>The route link for a block of this kind: its saved View's route once saved.</summary>
    public string Uri<T>(Func<string, T> kindRoute, ObjectSet set)
        where T : IRoute
    {
        // The version is not part of the key: the route depends only on ViewId or the query key.
        if (_uri == null || !ReferenceEquals(_uriQueryKey, set.QueryKey) || _uriViewId != ViewId)
        {
            _uriQueryKey = set.QueryKey;
            _uriViewId = ViewId;
            _uri = ViewId is { } id
                ? RouteLinks.Link(new ViewRoute(id))
                : RouteLinks.Link(kindRoute(set.QueryKey));
        }

        return _uri;
    }
}
