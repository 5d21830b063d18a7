using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// A view's filter button and the conditions editor it opens below it. The editor works on a copy of the
/// conditions of the query's filter that it can show, so the query in use is only replaced, never edited
/// in place; the filter's other conditions stay as they are.
/// </summary>
internal sealed class ObjectFilter
{
    private List<ISearchCriterion> _criteria = [];
    private readonly List<ISearchCriterion> _kept = [];
    private ISearchCriterion? _readFrom;
    private bool _read;

    public void Draw(Gui gui, DbSession session, EntityDefinition entity, ObjectSet set)
    {
        var query = set.Query;
        if (query is null)
            return;
        // A filter set from elsewhere, such as a revert, is read again.
        if (!_read || !ReferenceEquals(_readFrom, query.Filter))
            Read(session.ModelCollection, query.Filter);

        var popup = gui.GetPopup();
        var toggle = FilterControl.DrawFilterToggle(gui, _criteria, popup.IsOpen());
        if (toggle.Changed)
            popup.Toggle();

        var changed = false;
        var picker = gui.GetPicker<ISearchCriterion>();
        // The pick can land while the editor is closed; it is added all the same.
        if (picker.TryGetPicked(out var picked) && picked != null)
        {
            _criteria.Add(picked);
            changed = true;
        }

        if (popup.IsOpen())
        {
            using (popup.Enter(PopupPlacement.Anchored(toggle.LayoutNode, 1f, 1f, 1f, 0f).Offset(0, 4)))
            using (gui.Node().Width(520).Padding(12).Enter())
            {
                GuiControls.DrawPopupBackgroundBorderAndShadow(gui, gui.CurrentNode);
                if (FilterControl.DrawFilters(gui, session, entity, _criteria, out var edited))
                    picker.Open(FilterControl.PickCondition(entity));
                changed |= edited;
            }
        }

        if (changed)
            Write(set, query);
    }

    private void Read(ModelCollection model, ISearchCriterion? filter)
    {
        _read = true;
        _readFrom = filter;
        _criteria = [];
        _kept.Clear();
        var parts = Copy(filter) switch
        {
            null => [],
            MultiCriterion { Type: MultiCriterion.MultiType.AND } all => all.Criterions,
            var one => [one],
        };
        foreach (var part in parts)
        {
            // The editor shows conditions on a field of the model, inverted or not.
            var inner = part is NotCriterion not ? not.Criterion : part;
            if (model.TryGetById<IField>(FilterControl.FieldOf(inner), out _))
                _criteria.Add(part);
            else
                _kept.Add(part);
        }
    }

    private void Write(ObjectSet set, ObjectQuery query)
    {
        List<ISearchCriterion> parts = [.. _kept, .. _criteria];
        var filter = parts.Count switch
        {
            0 => null,
            1 => parts[0],
            _ => new MultiCriterion { Type = MultiCriterion.MultiType.AND, Criterions = parts },
        };
        // A copy, so editing the conditions in place later doesn't reach the query.
        query.Filter = Copy(filter);
        _readFrom = query.Filter;
        set.QueryMightHaveChanged();
    }

    private static ISearchCriterion? Copy(ISearchCriterion? filter) =>
        filter is null ? null : ObjectQuery.TryDecode(new ObjectQuery { Sources = [], Filter = filter }.Encode()).Filter;
}
