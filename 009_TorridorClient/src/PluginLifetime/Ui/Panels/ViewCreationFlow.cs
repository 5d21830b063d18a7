/*
 * Supplies the creation dialog for a new View: the user enters a name, chooses a non-abstract
 * entity type, picks a display kind and, for kanban, a field to group columns by. These choices
 * are kept in the flow's fields between frames. The dropdown item arrays are built when the type
 * list first loads and rebuilt when the type changes. On Create, the draft view gets a default
 * name and an encoded query over the chosen type, grouped by the column field when one is set.
 */
using System;
using System.Linq;
using Torridor.Ui;
using static Torridor.Ui.Controls.GuiControls;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.ObjectViews;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal sealed class ViewCreationFlow : CreationFlow
{
    /// <summary>
    /// This stays null until the first Draw fills it, so it also marks whether the type list has
    /// been loaded.
    /// </summary>
    private EntityDefinition[] _types = null!;
    private EntityDefinition? _type;

    /// <summary>The kanban columns field; <see langword="null"/> means no grouping (one column).</summary>
    private IField? _columns;

    private DropDownItem[] _typeItems = [];
    /// <summary>
    /// Holds the fields of the chosen type that pass KanbanColumns.HasDomain. Their indexes match
    /// _groupableItems.
    /// </summary>
    private IField[] _groupable = [];
    private DropDownItem[] _groupableItems = [];

    public override string Name => UiText.View;

    public override CreationStep Draw(Gui gui, CreationDraft draft)
    {
        var view = draft.Session.GetObjFromGuid<View>(draft.Object.ObjId).Value;
        // A kind with an empty Guid id counts as unset and falls back to List, so one of the kind
        // buttons shows as selected.
        if (view.Kind.Id == Guid.Empty) view.Kind = View.KindEnum.List;

        if (_types == null)
        {
            _types = draft.Session.ModelCollection.EntityDefinitionsWithoutLinks
                .Where(x => x.IsAbstract == false)
                .OrderBy(x => x.Label)
                .ToArray();
            _typeItems = _types.Select(x => new DropDownItem(x.Label, x.Icon)).ToArray();
        }

        using (EnterContent(gui))
        {
            {
                var name = GuiControls.DrawLabeledInput(gui, UiText.Name, view.Name, new GuiControls.TextInputOptions
                {
                    Width = Size.Expand(),
                    Placeholder = _type?.Label,
                });
                if (name.Changed) view.Name = name.Value;
            }

            {
                var type = GuiControls.DrawLabeledDropDown(
                    gui, UiText.Type, _typeItems, Array.IndexOf(_types, _type),
                    new GuiControls.DropDownOptions { HasIcons = true });
                if (type.Changed)
                {
                    // A negative index clears the type. Otherwise the index maps directly into
                    // _types, because _typeItems was built in the same order; for example, picking
                    // item 2 selects _types[2].
                    _type = type.Value is >= 0 ? _types[type.Value] : null;
                    _groupable = _type?.GetAllFields().Where(KanbanColumns.HasDomain).ToArray() ?? [];
                    _groupableItems = _groupable.Select(x => new DropDownItem(x.Label, x.TypeIcon)).ToArray();
                    // A column field chosen earlier belongs to the old type, so it is reset.
                    _columns = null;
                }
            }

            using (gui.Node().Width(Size.Expand()).Gap(4).Enter())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextMuted);
                gui.DrawText(UiText.Kind);
                using (gui.Node().Width(Size.Expand()).FlowX().Gap(6).Enter())
                {
                    KindButton(gui, view, View.KindEnum.List, UiText.List, Icons.ViewList);
                    KindButton(gui, view, View.KindEnum.Grid, BaseModelText.Grid, Icons.ViewGrid);
                    KindButton(gui, view, View.KindEnum.Kanban, BaseModelText.Kanban, Icons.ViewKanban);
                    KindButton(gui, view, View.KindEnum.Gallery, UiText.Gallery, Icons.ViewGallery);
                }
            }

            // The columns dropdown appears only for kanban with a type chosen. Switching away from
            // kanban keeps _columns, but Create ignores it then.
            if (view.Kind == View.KindEnum.Kanban && _type != null)
            {
                var columns = GuiControls.DrawLabeledDropDown(
                    gui, UiText.ColumnsFromLabel, _groupableItems, Array.IndexOf(_groupable, _columns),
                    new GuiControls.DropDownOptions { HasIcons = true });
                if (columns.Changed) _columns = columns.Value is >= 0 ? _groupable[columns.Value] : null;
            }
        }

        using (gui.EnterPopupFooter())
        {
            var step = CancelAndCreate(gui, draft, _type != null);
            if (step == CreationStep.Create && _type != null)
            {
                // An empty name falls back to the type label, which is also the placeholder shown
                // in the name field.
                if (view.Name == "") view.Name = _type.Label;
                ObjectQuery query = new() { Sources = [new TypeSource { TypId = _type.Id }] };
                // Grouping is added only for kanban with a column field. Every other case gets an
                // ungrouped query over the type.
                if (view.Kind == View.KindEnum.Kanban && _columns != null)
                    query.Groups = [new GroupLevel { FieldId = _columns.Id, IncludeEmpty = true }];
                view.Query = query.Encode();
            }

            return step;
        }
    }

    /// <summary>A large clickable button for picking a view kind: icon above a label; the current kind is
    /// shown as selected. The styled equivalent of a radio button.</summary>
    private static void KindButton(Gui gui, View view, View.KindEnum kind, string label, string icon)
    {
        using (gui.Node(Size.Expand(), 100).ContentAlign(0.5f).Enter())
        {
            if (kind == view.Kind)
            {
                gui.DrawSdBackgroundRect(10).Stroke(Colors.Focus, 2);
                gui.SetTextColor(Colors.Accent);
            }
            else
            {
                gui.DrawSdBackgroundRect(10).Stroke(Colors.Border, 1);
            }

            // The click changes the kind at once. The icon drawn below already uses the accent
            // color in this frame, but the border, drawn before the click check, changes on the
            // next frame.
            if (gui.CurrentNode.GetInteractable().OnClick()) view.Kind = kind;

            Icons.DrawIcon(gui, icon, 60, kind == view.Kind ? Colors.Accent : null);
            gui.SetTextSize(13);
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.DrawText(label);
        }
    }
}
