/*
 * Turns stored views and list addresses into routing results and object queries. ConstructFromView
 * waits until the view record is loaded, reads it as a View, decodes its stored query and picks a
 * panel by the view's kind. QueryFromUri resolves a list address to a query.
 */
using System;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Querying;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Data.Model;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal static class ObjectViewUris
{
    public static RouteResult ConstructFromView(Guid viewId, ProjectScope projectScope)
    {
        var viewObj = projectScope.Session.LookupObj<RootEntity>(viewId);
        // Any presence other than loaded, including no access or not found, yields WaitForObject
        // here.
        if (viewObj.Presence != ObjPresence.OBJ_LOADED) return RouteResult.WaitForObject(viewId);
        View view;
        // A loaded record that cannot be read as a View falls through to NotHandled.
        if (projectScope.Session.LookupObj<View>(viewId) is (ObjPresence.OBJ_LOADED, var v))
        {
            view = v;
        }
        else return RouteResult.NotHandled;

        
        var query = ObjectQuery.TryDecode(view.Query.AsSpan());
        if (query == null) return RouteResult.NotHandled;
        if (view.Kind == View.KindEnum.Grid) return RouteResult.Show(new TablePanel(projectScope, projectScope.Session, query, viewId));
        if (view.Kind == View.KindEnum.Kanban) return RouteResult.Show(new KanbanPanel(projectScope, query, viewId));
        if (view.Kind == View.KindEnum.Gallery) return RouteResult.Show(new GalleryPanel(projectScope, query, viewId));
        // Any kind other than grid, kanban or gallery is shown as a plain object list.
        return RouteResult.Show(new ObjectListPanel(projectScope, query, viewId));
    }

    /// The query of a list address. A bare type id stands for all the objects of that type and is `null` when the
    /// type is unknown; anything else is decoded as an encoded query.
    public static ObjectQuery? QueryFromUri(string query, ProjectScope projectScope)
    {
        if (Guid.TryParse(query, out var sourceId))
        {
            // A parsed id that names no entity definition in the model gives null rather than a
            // query over an unknown type.
            if (!projectScope.Session.ModelCollection.TryGetById<EntityDefinition>(sourceId, out _)) return null;
            return new ObjectQuery { Sources = [new TypeSource { TypId = sourceId }] };
        }
        return ObjectQuery.TryDecode(query.AsSpan());
    }
}
