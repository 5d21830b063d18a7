/*
 * Shows a list view of the objects a query selects, in a tab. The panel owns one object set,
 * seeded from the query, and every header control and the list itself draws from and edits that
 * set. Each frame works out the listed entity from the set's current query, draws the header row
 * of title, saved view, filter, sort, grouping, nesting and a new-object button, then the list
 * below it. The title, icon and URI are derived from the saved view and the same set, so they
 * change as the query does.
 */
using System;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.BaseModel.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Ui;
using Torridor.Data.Localization;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;
using IPanel=Torridor.Ui.IPanel;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal sealed class ObjectListPanel : IPanel
{
	private readonly ProjectScope _projectScope;

	/// <summary>
	/// The one set that all controls read and change; a change made by one control is seen by the
	/// others on the next draw.
	/// </summary>
	private readonly ObjectSet _set = new();
	private readonly SavedView _savedView = new(View.KindEnum.List);
	
	// Shared view UI.
	private readonly ObjectFilter _filter = new();
	private readonly ObjectSort _sort = new();
	private readonly ObjectGrouping _grouping = new();
	private readonly ObjectNesting _nesting = new();
	private readonly ObjectList _list = new();

	/// <summary>
	/// Built once and handed to the saved view as the fallback when it builds the panel title.
	/// </summary>
	private static readonly Text EntityTitle = UiText.EntityPlural("");

	public ObjectListPanel(ProjectScope projectScope, ObjectQuery query, Guid? viewId = null)
	{
		_projectScope = projectScope;
		_savedView.ViewId = viewId;
		// The set is given a clone, so editing the set's query does not write back into the
		// caller's query object.
		_set.SetQuery(query.Clone());
	}

	public void DrawGui(Gui gui, bool focused)
	{
		var database = _projectScope.Session;
		// Recomputed every frame from the current query, so a change made by a control takes
		// effect on the next frame.
		var entity = ObjectSet.ListedEntity(database.ModelCollection, _set.Query);

		using var margin = gui.Node(Size.Expand()).Padding(10).Gap(8).Enter();
		using (gui.Node().Width(Size.Expand()).FlowX().Gap(8).ContentAlignY(0.5f).Enter())
		{
			ObjectViewHeader.DrawTitle(gui, database, GetTitle(), _set);
			_savedView.Draw(gui, database, entity, _set);

			// An empty expanding node pushes the filter, sort, grouping, nesting and new controls
			// to the right end of the header.
			gui.Node().Width(Size.Expand());
			_filter.Draw(gui, database, entity, _set);
			_sort.Draw(gui, database, entity, _set);
			_grouping.Draw(gui, database, entity, _set);
			_nesting.Draw(gui, database, _set);
			ObjectViewHeader.DrawNew(gui, database, entity, _set);
		}
		_list.Draw(gui, database, entity, _set);
	}

	public string GetTitle() => _savedView.Title(_projectScope.Session, _set, EntityTitle);
	public string GetIcon() => ObjectSet.ListedEntity(_projectScope.Session.ModelCollection, _set.Query).Icon ?? Icons.Default;
	/// <summary>
	/// The URI is built from a list route over the set, so it tracks the current query and saved
	/// view rather than the query the panel opened with.
	/// </summary>
	public string GetUri() => _savedView.Uri<ListRoute>(query => new ListRoute(query), _set);
}
