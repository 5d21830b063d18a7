/*
 * Renders one object set as a gallery of cards, with a header row of controls above the cards. The
 * filter, sort, grouping, saved-view and new-object controls all receive the same ObjectSet, so
 * the gallery draws whatever any of them changed in that frame. The listed entity is not stored:
 * it is recomputed from the set's query on every draw, so it follows query edits. Title and URI
 * come from a saved view built for the gallery view kind.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;
using Torridor.Data.Querying;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>Displays a set of objects as card-tiles — a gallery applies the same filter/sort/grouping machinery as a table but renders each object through the shared card view model.</summary>
internal sealed class GalleryPanel : IPanel {
	/// <summary>Identifies a gallery that simply lists entities of a given kind.</summary>
	private static readonly Torridor.Data.Localization.Text EntityTitle = Torridor.Ui.UiText.EntityGallery("");

	private readonly ProjectScope _projectScope;
	private readonly ObjectSet _set = new();
	private readonly SavedView _savedView = new(Torridor.BaseModel.Entities.View.KindEnum.Gallery);
	private readonly ObjectFilter _filter = new();
	private readonly ObjectSort _sort = new();
	private readonly ObjectGrouping _grouping = new();
	private readonly ObjectGallery _gallery = new();
	private readonly CardSource _cards = new();

	public GalleryPanel(ProjectScope projectScope, ObjectQuery query, Guid? viewId = null) {
		_projectScope = projectScope;
		_savedView.ViewId = viewId;
		// Keeps query.Clone() rather than the caller's instance, since the header controls go on
		// to edit the set's query.
		_set.SetQuery(query.Clone());
	}

	public void DrawGui(Gui gui, bool focused) {
		var session = _projectScope.Session;
		var entity = ObjectSet.ListedEntity(session.ModelCollection, _set.Query);

		using (gui.Node(Size.Expand()).Padding(10).Gap(8).Enter()) {
			var header = gui.Node().Width(Size.Expand()).FlowX().ContentAlignY(0.5f).Gap(8);
			using (header.Enter()) {
				ObjectViewHeader.DrawTitle(gui, session, GetTitle(), _set);
				_savedView.Draw(gui, session, entity, _set);
				// An empty expanding node acts as a spacer, pushing the filter, sort and grouping
				// controls to the right edge of the header.
				gui.Node().Width(Size.Expand());
				_filter.Draw(gui, session, entity, _set);
				_sort.Draw(gui, session, entity, _set);
				_grouping.Draw(gui, session, entity, _set);

				ObjectViewHeader.DrawNew(gui, session, entity, _set);
				if (gui.IconButton(Icons.ThreeDots, size: 22)) {
					gui.OpenContextMenu(menu => {
						_cards.AddEditEntry(menu, session, entity);
					});
				}
			}

			_cards.DrawEditor(gui, header);

			_gallery.Draw(gui, session, _set, _cards.View(session, entity));
		}
	}

	public string GetTitle() => _savedView.Title(_projectScope.Session, _set, EntityTitle);
	public string? GetIcon() => ObjectSet.ListedEntity(_projectScope.Session.ModelCollection, _set.Query).Icon ?? Icons.Default;
	public string? GetUri() => _savedView.Uri(query => new GalleryRoute(query), _set);
}
