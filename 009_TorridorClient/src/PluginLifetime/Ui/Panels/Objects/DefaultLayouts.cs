using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>
/// Generates default layouts from an entity's fields.
/// </summary>
internal static class DefaultLayouts
{
    /// <summary>
    /// Builds a detail layout from the entity's fields. Fields of the root entity and lazy references are left out, and list fields go last.
    /// </summary>
    public static LayoutData Detail(EntityDefinition entity)
    {
        EditLayout layout = new EditLayout(new LayoutData());

        foreach (var field in entity.GetAllFields())
        {
            // Fields inherited from the root entity are never placed.
            if (field.OwningEntity.Id == RootEntity.TypId)
                continue;

            if (field is ReferenceField { IsLazy: true })
                continue;

            if (IsList(field))
                continue;

            Insert(layout, field);
        }
        // list fields last
        foreach (var field in entity.GetAllFields())
        {
            if (field.OwningEntity.Id == RootEntity.TypId)
                continue;

            if (field is ReferenceField { IsLazy: true })
                continue;

            if (IsList(field) == false)
                continue;

            Insert(layout, field);
        }

        return layout.ToData();
    }

    /// <summary>
    /// Derives the creation layout from a detail layout. List fields and computed fields are left out, and tabs are kept only while they still hold any block.
    /// </summary>
    public static List<LayoutData> CreateNew(EntityDefinition entity, List<LayoutData> detail)
        => detail.Select(variant => EditLayout.Reflow(CreateNewBlocks(entity, variant.Blocks), variant.Columns)).ToList();

    private static IEnumerable<LayoutBlock> CreateNewBlocks(EntityDefinition entity, List<LayoutBlock> blocks)
    {
        var model = entity.Model.Collection;

        foreach (var block in blocks)
        {
            // A widget with no saveable values is left out.
            if (block.LayoutControl.ControlId == BuiltInWidgets.Tabs)
            {
                var inner = CreateNewTabs(entity, block.LayoutControl.ControlData);
                if (inner is not null)
                    yield return block with
                    {
                        LayoutControl = block.LayoutControl with
                        {
                            ControlData = inner
                        }
                    };
                continue;
            }

            // Blocks whose field id no longer resolves in the model are skipped rather than kept.
            if (model.TryGetById<IField>(block.LayoutControl.FldId, out var field) == false)
                continue;

            if (IsList(field))
                continue;

            if (field is FieldDefinition { IsComputed: true })
                continue;

            yield return block;
        }
    }

    private static string? CreateNewTabs(EntityDefinition entity, string data)
    {
        var tabs = TabsWidget.Read(data);
        var generated = TabsWidget.Generated(entity);
        var widest = LayoutData.ColumnCounts[0];

        var kept = new List<LayoutTab>();
        foreach (var tab in tabs.Tabs)
        {
            // A tab with no stored layout is read as an empty variant list.
            var layouts = BlockLayoutView.LoadVariants(tab.Layout ?? "[]");
            // Without a variant for the widest column count, one is derived first.
            if (layouts.Any(x => x.Columns == widest) == false)
                layouts.Insert(0, EditLayout.Variant(layouts, generated, widest));

            // Tabs nest: the tab's own variants go through the same creation pass, so a tab inside
            // a tab is filtered recursively.
            var result = CreateNew(entity, layouts);
            // A tab is dropped only when every variant came out empty; one non-empty variant keeps
            // the tab with all its variants.
            if (result.All(x => x.Blocks.Count == 0))
                continue;

            tab.Layout = JsonSerializer.Serialize(result, CompactJson.Options);
            kept.Add(tab);
        }

        // Null tells the caller to drop the whole tabs block, so no empty tabs widget reaches the
        // creation form.
        if (kept.Count == 0)
            return null;

        tabs.Tabs = kept;
        return TabsWidget.Write(tabs);
    }

    public static void Insert(EditLayout layout, IField field)
    {
        var (widget, data) = ClientData.Host.Widgets.For(field);
        var size = widget.PreferredSize;

        // Width is clamped to the layout's columns, so a widget preferring 4 columns in a 2-column
        // layout gets 2.
        layout.AutoInsert(field.Id,
            System.Math.Min(size.Width, layout.Columns), size.Height,
            new LayoutControl { FldId = field.Id, ControlId = widget.Declaration.Id, ControlData = data },
            widget.Declaration.Growable);
    }

    private static bool IsList(IField field)
        => field is ReferenceField { RefType: RefType.Multiple };
}
