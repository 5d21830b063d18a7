/*
 * Registers a route handler for each built-in panel, turning a route value into a route result.
 * Every handler captures the same ProjectScope and runs whenever its route is resolved, not at
 * registration. A handler answers Show with a new panel, NotHandled when the route's data does not
 * resolve, WaitForObject while a referenced object is not yet present, or RedirectTo another
 * route.
 */
using System;
using Torridor.Data.Model;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.Host;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.PluginLifetime.Ui.Panels.ModelGraph;
using Torridor.Client.PluginLifetime.Ui.Panels.Settings;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;

namespace Torridor.Client.PluginLifetime.Ui.Panels
{
    /// <summary>
    /// The client's built-in panels, each registered with its route type. A plugin registers additional panels the same
    /// way -- the shell never names a panel class.
    /// </summary>
    internal static class BuiltInPanels
    {
        public static void Register(ClientConfigureContext ctx, ProjectScope projectScope)
        {
            // The new-tab setting is read again each time this route is resolved, so a changed
            // setting applies to the next tab opened.
            ctx.RegisterPanel<NewTabRoute>(r => RouteResult.Show(NewTab(projectScope)));
            ctx.RegisterPanel<ImportDumpRoute>(r => RouteResult.Show(new ImportDumpPanel(projectScope)));
            ctx.RegisterPanel<DemoRoute>(r => RouteResult.Show(new DemoPanel(projectScope)));
            ctx.RegisterPanel<NetworkMessagesRoute>(r => RouteResult.Show(new NetworkMessagesPanel(projectScope)));
            ctx.RegisterPanel<IconGalleryRoute>(r => RouteResult.Show(new IconGalleryPanel()));

            // Handled only when the type id names a known entity that is neither an input nor
            // server-owned; any other id yields NotHandled.
            ctx.RegisterClientPanel<CreateRoute>(r =>
            {
                if (projectScope.Session.ModelCollection.TryGetById(r.TypId, out EntityDefinition? entity) &&
                    entity.IsInput == false &&
                    entity.IsServerOwned == false)
                {
                    // Unlike CreateObjectPanel.Open, this route does not choose among the entity's
                    // registered creation flows; it always uses the form flow.
                    var panel = new CreateObjectPanel(entity, projectScope, new CreationContext(), new FormCreationFlow(projectScope));
                    // The continuation runs after the panel is shown and opens the saved object in
                    // the workspace; a panel closed unsaved completes with null, so nothing opens.
                    projectScope.PluginScope.Context.RunAsync(async () =>
                    {
                        if (await panel.Result is { } obj)
                        {
                            projectScope.Workspace.Open(obj);
                        }
                    });
                    return RouteResult.Show(panel);
                }
                else
                {
                    return RouteResult.NotHandled;
                }
            });

            ctx.RegisterPanel<ModelGraphRoute>(r => RouteResult.Show(new ModelGraphPanel(projectScope)));
            ctx.RegisterPanel<NavigationRoute>(r => RouteResult.Show(new NavigationPanel(projectScope)));
            ctx.RegisterPanel<SearchRoute>(r => RouteResult.Show(new SearchPanel(projectScope)));
            ctx.RegisterPanel<ListRoute>(r =>
            {
                // The list, kanban, gallery and table routes share this rule: a query string that
                // QueryFromUri cannot turn into a query leaves the route unhandled.
                if (ObjectViewUris.QueryFromUri(r.Query, projectScope) is { } query)
                    return RouteResult.Show(new ObjectListPanel(projectScope, query));
                else
                    return RouteResult.NotHandled;
            });
            ctx.RegisterPanel<KanbanRoute>(r =>
            {
                if (ObjectViewUris.QueryFromUri(r.Query, projectScope) is { } query)
                    return RouteResult.Show(new KanbanPanel(projectScope, query));
                else
                    return RouteResult.NotHandled;
            });
            ctx.RegisterPanel<GalleryRoute>(r =>
            {
                if (ObjectViewUris.QueryFromUri(r.Query, projectScope) is { } query)
                    return RouteResult.Show(new GalleryPanel(projectScope, query));
                else
                    return RouteResult.NotHandled;
            });
            ctx.RegisterPanel<TableRoute>(r =>
            {
                // Of the four view panels, only the table panel is also handed the session.
                if (ObjectViewUris.QueryFromUri(r.Query, projectScope) is { } query)
                    return RouteResult.Show(new TablePanel(projectScope, projectScope.Session, query));
                else
                    return RouteResult.NotHandled;
            });

            ctx.RegisterPanel<DetailRoute>(r => RouteResult.Show(new ObjectDetailPanel(r.ObjId, projectScope)));
            ctx.RegisterPanel<HistoryRoute>(r => RouteResult.Show(new HistoryPanel(projectScope)));
            ctx.RegisterPanel<AccessRoute>(r => RouteResult.Show(new AccessPanel(projectScope)));
            ctx.RegisterPanel<SettingsRoute>(r =>
            {
                // A settings route without a page opens the General page.
                if (r.Page is not { } page)
                    return RouteResult.Show(new SettingsPanel(projectScope, SettingPageKind.General));

                var names = Enum.GetNames<SettingPageKind>();
                // Page names match the enum names regardless of case, so "general" finds General;
                // a name matching none gives an index of -1 and the route is NotHandled.
                var index = Array.FindIndex(names, x => string.Equals(x, page, StringComparison.OrdinalIgnoreCase));
                return index >= 0 ? RouteResult.Show(new SettingsPanel(projectScope, (SettingPageKind)index))
                    : RouteResult.NotHandled;
            });

            ctx.RegisterPanel<DashboardRoute>(r =>
            {
                // The id is looked up as a RootEntity first: if no object is present yet, the
                // route waits for it. If one is present but not as a Dashboard, the route is
                // NotHandled.
                if (projectScope.Session.LookupObj<RootEntity>(r.DashboardId).Presence != ObjPresence.Present)
                    return RouteResult.WaitForObject(r.DashboardId);
                if (projectScope.Session.LookupObj<Dashboard>(r.DashboardId).Presence != ObjPresence.Present)
                    return RouteResult.NotHandled;

                return RouteResult.Show(new DashboardPanel(r.DashboardId, projectScope));
            });
            // The view's stored configuration decides the whole route result, including whether it
            // is handled at all.
            ctx.RegisterPanel<ViewRoute>(r => ObjectViewUris.ConstructFromView(r.ViewId, projectScope));
            ctx.RegisterPanel<ObjectRoute>(r =>
            {
                // If the object is not present yet, the route waits for it rather than failing.
                var objLookup = projectScope.Session.LookupObj<RootEntity>(r.ObjId);
                // The link's panel: open the object's owner-registered panel for its type -- a dashboard's is
                // `DashboardPanel`, exactly as its `DashboardUi` says.
                return objLookup.Presence == ObjPresence.Present ?
                    RouteResult.RedirectTo(projectScope.PluginScope.EntityUis.OpenRoute(objLookup.Value)) :
                    RouteResult.WaitForObject(r.ObjId);
            });
        }

        /// <summary>
        /// A fresh tab's content. The new-tab setting may name a URI as its panel from among those the client
        /// serves -- a workspace page's, say -- and anything else falls back to the plain new-tab panel.
        /// </summary>
        private static IPanel NewTab(ProjectScope projectScope)
        {
            // A null or empty setting skips straight to the plain panel.
            var setting = ClientData.GetSetting(BaseModelSettings.NewTabUri);
            // Parameters are stripped before comparing, so a setting naming the plain new-tab
            // panel, with or without parameters, is not resolved through PanelFromUri. That panel
            // is built directly below, as it is for any URI that PanelFromUri cannot turn into a
            // panel.
            if (setting is { Length: > 0 } &&
                !string.Equals(UriParameters.Strip(setting), NewTabPanel.Uri, StringComparison.OrdinalIgnoreCase) &&
                PanelUri.PanelFromUri(setting, projectScope) is { } panel)
                return panel;

            return new NewTabPanel(projectScope);
        }
    }
}
