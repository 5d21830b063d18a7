using System.Text.Json;
using Torridor.BaseModel.Ui;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui.Host;
using Torridor.Ui;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using RalnoNia;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Query result count module. It counts entities of one entity definition that
/// match every criterion of the definition's filter.
/// </summary>
public class SearchResultCountWidget : IWidget
{
    private readonly WidgetSetup _setup;

    private Task<ObjectQueryResult>? result;

    private CounterDefinition _counterDefinition;

    /// <summary>
    /// Reads the counter definition from the widget's data.
    /// </summary>
    public SearchResultCountWidget(WidgetSetup setup)
    {
        _setup = setup;
        _counterDefinition = Read(_setup.Data);
    }

    public WidgetResult DrawOptions(Gui gui)
    {
        var model = _setup.Session.ModelCollection;
        // When the stored entity id is empty or unknown, entityDefinition stays null, the
        // drop-down shows no choice and the criteria editor below is hidden.
        model.TryGetById(_counterDefinition.EntityId, out EntityDefinition entityDefinition);

        var changed = false;

        using (GuiControls.EnterLabeledRow(gui, UiText.Name))
        {
            var name = gui.TextInput(_counterDefinition.Name, new TextInputOptions { Width = Size.Expand(), MinWidth = 0 });
            if (name.Changed)
            {
                _counterDefinition.Name = name.Value;
                changed = true;
            }
        }

        using (GuiControls.EnterLabeledRow(gui, BaseModelText.Counts))
        {
            var type = gui.DropDown(new EntityDropDownSource(model.EntityDefinitionsWithoutLinks.AsSpan()), entityDefinition,
                    new DropDownOptions { MinWidth = 0, HasIcons = true });
            type.LayoutNode.Width(Size.Expand());
            // Switching the counted type clears the criteria, because they were built for the
            // fields of the previous definition.
            if (type.Changed && type.Value is { } newType)
            {
                _counterDefinition.EntityId = newType.Id;
                _counterDefinition.Criteria.Clear();
                entityDefinition = newType;
                changed = true;
            }
        }

        // The criteria are editable only while an entity definition is selected.
        if (entityDefinition != null)
        {
            var condition = gui.GetPicker<ISearchCriterion>();
            // DrawFilters returns true when the user asks for a new criterion; the picked one is
            // added on a later frame through the picker.
            if (FilterControl.DrawFilters(gui, _setup.Session, entityDefinition, _counterDefinition.Criteria,
                    out var filterChanged))
                condition.Open(FilterControl.PickCondition(entityDefinition));
            if (condition.TryGetPicked(out var picked) && picked is { } chosen)
            {
                _counterDefinition.Criteria.Add(chosen);
                changed = true;
            }

            changed |= filterChanged;
        }

        if (!changed)
            return WidgetResult.None;
        // Dropping the cached task makes the next Draw run the query again with the saved
        // definition.
        result = null;
        return WidgetResult.Save(Write(_counterDefinition));
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        gui.DrawText(_counterDefinition.Name);

        // An empty id means no type was ever chosen, so no query is run.
        if (_counterDefinition.EntityId == Guid.Empty)
        {
            gui.DrawText(BaseModelText.NoQuery);
            return WidgetResult.None;
        }

        // The count is a query of the selected entity definition narrowed by the
        // criteria, every criterion must apply. It runs once and is reused until
        // the definition changes.
        result ??= ClientData.Host.Query(new ObjectQuery
        {
            Sources = [new TypeSource { TypId = _counterDefinition.EntityId }],
            Filter = new MultiCriterion
            {
                Type = MultiCriterion.MultiType.AND,
                Criterions = _counterDefinition.Criteria,
            },
        });

        // The task is polled each frame instead of awaited, so drawing never blocks; a faulted
        // task would throw when Result is read.
        if (!result.IsCompleted)
            gui.DrawText(UiText.Loading);
        else
            gui.DrawText(result.Result.TotalCount.ToString());

        return WidgetResult.None;
    }

    /// <summary>
    /// Reads an attribute's <see cref="CounterDefinition"/> text,
    /// defaulting when the attribute holds none.
    /// </summary>
    internal static CounterDefinition Read(string? data)
    {
        // Empty text or JSON that fails to deserialize both fall back to a fresh default
        // definition.
        var counterDefinition =
            string.IsNullOrEmpty(data) ? null : SafeJson.Deserialize<CounterDefinition>(data, QueryJson.Options).Value;
        return counterDefinition ?? new CounterDefinition();
    }

    /// <summary>
    /// Serializes a <see cref="CounterDefinition"/> to the attribute's text.
    /// </summary>
    internal static string Write(CounterDefinition definition)
        => JsonSerializer.Serialize(definition, QueryJson.Options);
}
