/*
 * Registers the built-in route record types with the shared plugin context when Configure is
 * called. Each route goes in under a name and a one-sentence description of what it shows. Each
 * call registers one route type and reads nothing from the others.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

internal sealed class BuiltInRouteDeclarations : ISharedPlugin
{
	public void Configure(SharedConfigureContext ctx)
	{
		ctx.RegisterRoute<DetailRoute>("Detail", "An object's detail page, always in its detail layout.");
		// Object is the only registration here that passes isPrimary: true. By its description it
		// opens however its type opens, whereas Detail always uses the detail layout.
		ctx.RegisterRoute<ObjectRoute>(
			"Object",
			"An object, opened however its type opens: a view as its list, a dashboard as its board, "
			+ "anything else as its detail page.",
			isPrimary: true);
		ctx.RegisterRoute<ViewRoute>("View", "A saved view, shown as its kind (list, grid, kanban or gallery).");
		ctx.RegisterRoute<DashboardRoute>("Dashboard", "A dashboard.");

		// By their descriptions, List and Table accept a query or a type id, while Kanban and
		// Gallery take only a query.
		ctx.RegisterRoute<ListRoute>("List", "A list of the objects a query finds, or of one type's objects when given a type id.");
		ctx.RegisterRoute<TableRoute>("Table", "A grid of the objects a query finds, or of one type's objects when given a type id.");
		ctx.RegisterRoute<KanbanRoute>("Kanban", "A kanban board of the objects a query finds.");
		ctx.RegisterRoute<GalleryRoute>("Gallery", "A gallery of the objects a query finds.");
		ctx.RegisterRoute<SearchRoute>("Search", "The search panel.");
		ctx.RegisterRoute<NavigationRoute>("Navigation", "The navigation: favorites and the project's shared entries.");
		ctx.RegisterRoute<HistoryRoute>("History", "The project's change history.");
		ctx.RegisterRoute<AccessRoute>("Access", "Roles and access rules.");
		ctx.RegisterRoute<ModelGraphRoute>("ModelGraph", "The model editor.");
		ctx.RegisterRoute<SettingsRoute>("Settings", "The settings, at a page (general, members, ...) or the first one.");
		ctx.RegisterRoute<NewTabRoute>("NewTab", "A new tab: the configured start page, else the empty new tab.");
		ctx.RegisterRoute<ImportDumpRoute>("ImportDump", "The panel that imports a JSON dump.");
		ctx.RegisterRoute<DemoRoute>("Demo", "The control demo panel.");
		ctx.RegisterRoute<NetworkMessagesRoute>("NetworkMessages", "The client's network message log.");
		ctx.RegisterRoute<IconGalleryRoute>("IconGallery", "The icon gallery.");
	}
}
