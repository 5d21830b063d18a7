/*
 * Shows a query's objects as a kanban board panel. The constructor clones the incoming query,
 * passes it through KanbanColumns.EnsureLevel for the listed entity and stores it in one
 * ObjectSet. Every header control and the board receive that same set on each DrawGui call. The
 * panel's title and URI come from the saved view.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>Shows the objects of a query as a kanban board.</summary>
internal sealed class KanbanPanel : IPanel
{
	static readonly Text EntityTitle = UiText.EntityBoard("");

	private readonly ProjectScope _projectScope;
	private readonly ObjectSet _set = new();
	private readonly SavedView _savedView = new(View.KindEnum.Kanban);
	private readonly ObjectFilter _filter = new();
	private readonly ObjectSort _sort = new();
	private readonly KanbanColumns _columns = new();
	private readonly ObjectKanban _kanban = new();
	private readonly CardSource _cards = new();

	public KanbanPanel(ProjectScope projectScope, ObjectQuery query, Guid? viewId = null)
	{
		_projectScope = projectScope;
		_savedView.ViewId = viewId;

		// The caller's query object is not the one handed to EnsureLevel or stored in _set.
		ObjectQuery normalized = query.Clone();
		KanbanColumns.EnsureLevel(ObjectSet.ListedEntity(projectScope.Session.ModelCollection, normalized),
			normalized);

		_set.SetQuery(normalized);
	}

	public void DrawGui(Gui gui, bool focused)
	{
		DbSession session = _projectScope.Session;
		// The entity is looked up again on each frame from _set.Query rather than cached, so it
		// always matches the query the set holds now.
		EntityDefinition entity = ObjectSet.ListedEntity(session.ModelCollection, _set.Query);

		using EnteredLayoutNodeScope _ = gui.Node(Size.Expand()).Padding(10).Gap(8).Enter();

		LayoutNode header = gui.Node().Width(Size.Expand()).FlowX().Gap(8).ContentAlignY(0.5f);

		using (header.Enter())
		{
			ObjectViewHeader.DrawTitle(gui, session, GetTitle(), _set);
			_savedView.Draw(gui, session, entity, _set);
			// This empty node expands to take the free width of the row, which pushes the controls
			// that follow to its right end.
			gui.Node().Width(Size.Expand());

			_filter.Draw(gui, session, entity, _set);
			_sort.Draw(gui, session, entity, _set);
			_columns.Draw(gui, session, entity, _set);
			ObjectViewHeader.DrawNew(gui, session, entity, _set);

			if (gui.IconButton(Icons.ThreeDots, size: 22))
			{
				gui.OpenContextMenu(menu => _cards.AddEditEntry(menu, session, entity));
			}
		}

		_cards.DrawEditor(gui, header);
		// The board's card view is built on each frame from the session, the entity and the set's
		// hidden field.
		_kanban.Draw(gui, session, entity, _set, _cards.View(session, entity, ObjectKanban.HiddenField(_set)));
	}

	public string GetTitle() => _savedView.Title(_projectScope.Session, _set, EntityTitle);
	public string GetIcon() => ObjectSet.ListedEntity(_projectScope.Session.ModelCollection, _set.Query).Icon ?? Icons.Default;
	/// <summary>
	/// The saved view builds the URI, using KanbanRoute to wrap the query.
	/// </summary>
	public string GetUri() => _savedView.Uri(query => new KanbanRoute(query), _set);
}
