using System.Collections.Immutable;
using System.Runtime.InteropServices;
using RalnoNia;
using RalnoNia.Internal;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// A view's live search: a container holding the type dropdown attached to the left of a fulltext input, and a
/// filter toggle that opens the criteria editor below it. It searches the selected type with an
/// <see cref="ObjectQuery"/>; all criteria combine by AND, the fulltext as its own criterion.
/// </summary>
internal sealed class ObjectSearchBar(Guid rootTypeId)
{
    // The container's and the type selector's corner radius.
    const float Radius = 4;

    readonly Guid _rootTypeId = rootTypeId;
    Guid _selectedTypeId = rootTypeId;
    List<ISearchCriterion> _criteria = [];
    bool _showFilters;
    string _fulltext = "";
    bool _focusRequested;
    bool _showAll;
    ModelCollection? _typesOf;
    ImmutableArray<EntityDefinition> _types = [];

    /// <summary>
    /// Focuses the search text box the next time it is drawn.
    /// </summary>
    public void RequestFocus() => _focusRequested = true;

    /// <summary>
    /// The type the view's queries select from: its root type, until the dropdown selects another one.
    /// Falls back to the root type when the selected one is no longer in the collection.
    /// </summary>
    public EntityDefinition Type(ModelCollection collection)
    {
        // A selected type that has left the collection resets the selection to the root, so later
        // searches use the root type as well.
        if (collection.TryGetById<EntityDefinition>(_selectedTypeId, out var selected))
            return selected;
        _selectedTypeId = _rootTypeId;
        return collection.GetById<EntityDefinition>(_rootTypeId);
    }

    /// <summary>
    /// Whether the search is empty: the "all" type, no fulltext and no criteria, and showing all objects was
    /// not asked for. Then no search is sent.
    /// </summary>
    public bool ShowsNothing => !_showAll && _selectedTypeId == RootEntity.TypId
        && _fulltext.Length == 0 && _criteria.Count == 0;

    /// <summary>
    /// Sends the view's current query to its set, unless the search <see cref="ShowsNothing"/>.
    /// </summary>
    public void Search(ObjectSet set)
    {
        // An empty search sends no query at all, so the set keeps whatever it last showed.
        if (ShowsNothing)
            return;
        // The fulltext criterion is always included, also when empty; the remaining criteria
        // follow it under the same AND.
        var query = new ObjectQuery
        {
            Sources = [new TypeSource { TypId = _selectedTypeId }],
            Filter = new MultiCriterion
            {
                Type = MultiCriterion.MultiType.AND,
                Criterions =
                [
                    new FullTextCriterion { Value = _fulltext },
                    .._criteria,
                ],
            },
        };
        set.SetQuery(query);
    }

    /// <summary>
    /// Draws the hint shown while the search is empty, with a link that sets <see cref="_showAll"/> and
    /// searches for all objects.
    /// </summary>
    public void DrawEmptyState(Gui gui, ObjectSet set)
    {
        using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).Gap(6).ContentAlign(0.5f, 0.3f).Enter())
        {
            gui.SetTextColor(in Colors.TextHint);
            gui.DrawText(UiText.SearchEmptyHint);
            if (!GuiControls.Link(gui, UiText.ShowAll))
                return;
            // Set before searching, otherwise ShowsNothing would still hold and Search would
            // return without a query.
            _showAll = true;
            Search(set);
        }
    }

    /// <summary>
    /// Called on every change of the type, the fulltext or the criteria: cancels <see cref="_showAll"/>
    /// and searches.
    /// </summary>
    void Changed(ObjectSet set)
    {
        // Any edit drops the "show all" request, so clearing the type, text and criteria returns
        // the view to its empty state.
        _showAll = false;
        Search(set);
    }

    /// <summary>
    /// Draws the container: the type dropdown, a pipe and the fulltext input in one row, the filter toggle
    /// at its right. Returns the interactions the input had this frame.
    /// </summary>
    public ObjectSearchInput Draw(Gui gui, DbSession session, ObjectSet set)
    {
        var input = default(ObjectSearchInput);
        using (gui.Node().Width(Size.Expand()).Height(28f).FlowX().Enter())
        {
            gui.DrawSdBackgroundRect(Radius).SolidColor(Colors.Surface);
            // The type list is cached per collection; a new collection instance recomputes it.
            var types = Types(session.ModelCollection);
            // With one type or none there is nothing to switch between, so neither the dropdown
            // nor its pipe is drawn.
            if (types.Length > 1)
            {
                DrawTypeSelector(gui, Type(session.ModelCollection), types, set);
                // A one-unit-wide node drawn in the active surface colour forms the pipe between
                // the selector and the input.
                using (gui.Node(1.0f, Size.Expand()).Enter())
                {
                    gui.DrawBackgroundRect(in Colors.SurfaceActive);
                }
            }

            var focused = DrawFulltextInput(gui, set, ref input);
            if (FilterControl.DrawFilterToggle(gui, _criteria, _showFilters))
                _showFilters = !_showFilters;

            // The border is drawn last so it lies over the children; a focused input gets a
            // thicker focus-coloured stroke.
            if (focused)
                gui.DrawSdRect(gui.CurrentNode.Rect, Radius).Stroke(Colors.Focus, 2);
            else
                gui.DrawSdRect(gui.CurrentNode.Rect, Radius).Stroke(Colors.Border, 1);
        }
        return input;
    }

    /// <summary>
    /// Draws the filter editor while its toggle is on, and adds the criterion its picker builds. Opening the
    /// picker or changing a criterion searches again.
    /// </summary>
    public void DrawFilters(Gui gui, DbSession session, ObjectSet set)
    {
        var editor = gui.GetPicker<ISearchCriterion>();
        var type = Type(session.ModelCollection);
        if (_showFilters)
        {
            // A true result means the picker should open with the conditions of the current type.
            if (FilterControl.DrawFilters(gui, session, type, _criteria, out var changed))
                editor.Open(FilterControl.PickCondition(type));
            if (changed)
                Changed(set);
        }

        // The picker can deliver a criterion while the filter editor is hidden; it is still added
        // and searched.
        if (editor.TryGetPicked(out var criterion) && criterion != null)
        {
            _criteria.Add(criterion);
            Changed(set);
        }
    }

    /// <summary>
    /// The types the dropdown switches between: the subtypes of the root type, computed once per model
    /// collection.
    /// </summary>
    ImmutableArray<EntityDefinition> Types(ModelCollection collection)
    {
        // Compared by reference, not by contents: a different but equal collection still rebuilds
        // the list.
        if (ReferenceEquals(_typesOf, collection))
            return _types;
        _typesOf = collection;
        // When the root type is missing the list is empty, which also hides the type selector.
        if (collection.TryGetById<EntityDefinition>(_rootTypeId, out var root))
            _types = [.. collection.EntityDefinitionsWithoutLinks.Where(x => x.IsSubtypeOf(root))];
        else
            _types = [];
        return _types;
    }

    /// <summary>
    /// Draws the type selector: the selected type and a dropdown, to the left of the pipe and the fulltext
    /// input. Switching the type resets the filters, their properties are the old type's.
    /// </summary>
    void DrawTypeSelector(Gui gui, EntityDefinition selected, ImmutableArray<EntityDefinition> types, ObjectSet set)
    {
        using (gui.Node().Height(Size.Expand()).Gap(6).FlowX().PaddingX(9).ContentAlignY(0.5f).Enter())
        {
            // the selector is tinted on hover, rounded on its left corners.
            var surface = gui.CurrentNode;
            var interactable = surface.GetInteractable().MakeFocusable(Interactions.Interact);
            var popup = gui.GetPopup();
            if (interactable.OnHover())
                gui.DrawSdBackgroundRect(Radius, 0, 0, Radius).SolidColor(Colors.SurfaceSubtle);
            if (interactable.OnInteract())
                popup.Toggle();
            gui.SetTextSize(13.0f);
            gui.SetTextColor(in Colors.TextTitle);
            gui.DrawText(selected.Id == RootEntity.TypId ? UiText.All : selected.Label);
            Icons.DrawIcon(gui, Icons.ChevronDown, 10, Colors.TextHint);

            var (opened, picked) = GuiControls.DropDownPopUp<EntityDefinition, EntityTypeSource>
                (gui, popup, surface, new(types), selected);
            // Picking the type already selected changes nothing and keeps the criteria.
            if (opened && picked != null && picked.Id != _selectedTypeId)
            {
                _selectedTypeId = picked.Id;
                // A new list instead of clearing, because the filter editor may still hold the old
                // list.
                _criteria = [];
                Changed(set);
            }
        }
    }

    /// <summary>
    /// The dropdown's options: each type with its label and icon, the root entity type shown as "all".
    /// </summary>
    readonly struct EntityTypeSource(ImmutableArray<EntityDefinition> types) : IDropDownSource<EntityDefinition>
    {
        readonly ImmutableArray<EntityDefinition> _types = types;

        public int Count => _types.Length;
        public EntityDefinition this[int index] => _types[index];

        public GuiControls.DropDownItem Describe(EntityDefinition option)
        {
            return new(option.Id == RootEntity.TypId ? UiText.All : option.Label,
                option.Icon ?? Icons.Default);
        }
    }

    /// <summary>
    /// Draws the fulltext input with the search icon at its left (a spinner while the set is loading a
    /// search), and the placeholder while it is empty and not focused.
    /// </summary>
    /// <returns>
    /// Whether the input is focused.
    /// </returns>
    bool DrawFulltextInput(Gui gui, ObjectSet set, ref ObjectSearchInput input)
    {
        using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).Gap(6).FlowX().PaddingX(9).ContentAlignY(0.5f).Enter())
        {
            using (gui.EnterDataScope("search-icon"))
            {
                // The spinner appears only while a real search is loading; an empty search shows
                // the plain icon.
                if (set.IsLoading && !ShowsNothing)
                    GuiControls.DrawSpinner(gui, 12, Colors.Accent);
                else
                    Icons.DrawIcon(gui, Icons.Search, 12, Colors.TextHint);
            }

            using (gui.Node().Name("search-input").Width(Size.Expand()).Enter())
            {
                var node = gui.CurrentNode;
                var actable = node.GetInteractable();
                if (actable.OnHover())
                    gui.SetCursor(PgCursor.Text);
                // The request is consumed once, so focus is not forced again on every frame.
                if (_focusRequested)
                {
                    actable.RequestFocus();
                    _focusRequested = false;
                }

                // Enter and the arrow keys count only while the input has focus; they are reported
                // to the caller, which activates or moves rows.
                if (actable.HasFocus() && actable.OnKeyDown(Key.Enter, KeyPropagationSettings.WhenBoxing))
                    input.Activate = true;
                if (actable.HasFocus() && actable.OnKeyDownWithRepeat(Key.Down, KeyPropagationSettings.WhenBoxing))
                    input.Move = 1;
                if (actable.HasFocus() && actable.OnKeyDownWithRepeat(Key.Up, KeyPropagationSettings.WhenBoxing))
                    input.Move = -1;
                
                // Clipping keeps long text inside the input, since word wrap is turned off.
                gui.SetClipRect(node.Rect);
                gui.SetTextSize(13.0f);
                gui.SetTextColor(in Colors.Text);
                gui.SetWordWrap(WordWrap.NoWordWrap);
                _fulltext = GuiControls.DrawEditableText2(gui, _fulltext, node, actable, out var changed,
                    interact: Interactions.Interact);
                if (changed)
                    Changed(set);
                // The placeholder is centred vertically over the empty input and hidden as soon as
                // it gains focus.
                if (_fulltext.Length == 0 && !actable.HasFocus())
                {
                    using (gui.Node().PositionRelativeToParent(0, 0.5f, 0, 0.5f).Enter())
                    {
                        gui.SetTextColor(in Colors.TextPlaceholder);
                        gui.DrawText(UiText.SearchAllFieldsPlaceholder);
                    }
                }

                return actable.HasFocus();
            }
        }
    }
}
