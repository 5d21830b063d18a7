using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui;
using Torridor.Data.Model;
using Torridor.Ui.Controls;
using RalnoNia;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// List of the objects that reference the current one through a reference
/// field, shown with a configurable tree definition.
/// </summary>
class TreeControl : IWidget
{
    private readonly WidgetSetup _setup;
    private readonly IField _field;

    private TreeDefinition? _tree;
    private GridAso? _list;

    /// <summary>
    /// Reads the chosen tree from the widget's data.
    /// </summary>
    public TreeControl(WidgetSetup setup)
    {
        // Only a reference field with a chosen tree gets a list.
        _setup = setup;
        _field = setup.Field;
        _tree = ReadTree(setup.Session.ModelCollection, setup.Data);
        _list = _tree != null && setup.Field is ReferenceField
            ? new GridAso(setup, _tree.Id)
            : null;
    }

    /// <summary>
    /// Draws the tree picker for a reference field; a new choice is saved as
    /// the widget's data.
    /// </summary>
    public WidgetResult DrawOptions(Gui gui)
    {
        // Only a reference field has a target entity whose trees can be offered.
        if (_field is not ReferenceField f)
            return WidgetResult.None;

        using var row = GuiControls.EnterLabeledRow(gui, BaseModelText.Tree);
        var tree = gui.DropDown(new TreeSource(f.OtherEntity.GetTrees()), _tree, new DropDownOptions { MinWidth = 0 });
        tree.LayoutNode.Width(Size.Expand());
        if (!tree.Changed || tree.Value is not { } newValue)
            return WidgetResult.None;
        _tree = newValue;
        // A new list is built at once, so the choice shows without reading the saved data again.
        _list = new GridAso(_setup, newValue.Id);

        return WidgetResult.Save(WriteTree(newValue));
    }

    /// <inheritdoc/>
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        if (_list == null)
        {
            // No tree -> no list, so the widget only shows a hint.
            gui.DrawText(BaseModelText.NoTreeConfigured);
            return WidgetResult.None;
        }

        return _list.Draw(gui, context);
    }

    /// <summary>
    /// Draws the labeled tree picker for a reference field. A new choice is
    /// stored in <paramref name="data"/>.
    /// </summary>
    public static bool DrawDataOptions(Gui gui, IField field, ref string? data, bool readOnly)
    {
        // Returns false for other field types so the caller leaves the data unchanged.
        if (field is not ReferenceField f)
            return false;

        var tree = gui.DrawLabeledDropDown(BaseModelText.Tree,
            new TreeSource(f.OtherEntity.GetTrees()), ReadTree(field.Model.Collection, data), new DropDownOptions { Readonly = readOnly });
        if (!tree.Changed || tree.Value is not { } cur)
            return false;
        data = WriteTree(cur);
        return true;
    }

    /// <summary>
    /// Reads the chosen <see cref="TreeDefinition"/> from a widget's data, by
    /// the tree's key; null when none is stored.
    /// </summary>
    internal static TreeDefinition? ReadTree(ModelCollection collection, string? data)
    {
        // Empty data, JSON that does not deserialize or a tree reference with no key all mean that
        // no tree is chosen.
        if (string.IsNullOrEmpty(data))
            return null;
        var options = SafeJson.Deserialize<TreeOptions>(data, CompactJson.Options).Value;
        if (options?.Tree.Key is not { Length: > 0 } key)
            return null;
        // The lookup is by the stored key; what it returns for a key no longer in the model
        // depends on GetByKey.
        return collection.GetByKey<TreeDefinition>(key);
    }

    /// <summary>
    /// Serializes a tree choice to a widget's data, as a reference by the
    /// tree's full key.
    /// </summary>
    internal static string WriteTree(TreeDefinition value)
        => JsonSerializer.Serialize(new TreeOptions(new ModelItemRef<TreeDefinition>(value.FullKey)), CompactJson.Options);

    private readonly struct TreeSource(ImmutableArray<TreeDefinition> trees) : IDropDownSource<TreeDefinition>
    {
        public int Count => trees.Length;
        public TreeDefinition this[int index] => trees[index];

        /// <inheritdoc/>
        public DropDownItem Describe(TreeDefinition option)
        {
            // Only the label is shown in the picker, so two trees with the same label look alike.
            return new DropDownItem(option.Label);
        }
    }
}
