using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>
/// A plain group: a titled box that carries its own stored block layout and draws it
/// embedded in the surrounding canvas, following the canvas into and out of edit mode.
/// </summary>
internal sealed class GroupWidget : IWidget, ILayoutContainer, ILayoutSource, IDisposable
{
    /// <summary>
    /// Holds the name and the layout JSON; edits change it in place and it is serialized whole on
    /// save.
    /// </summary>
    private readonly GroupData _data;
    private readonly BlockLayoutView _view;
    /// <summary>
    /// Set by the name field and by layout stores, and cleared only by TakeChanges, so each batch
    /// of edits yields one save result.
    /// </summary>
    private bool _changed;

    /// <summary>Creates the UI definition for the group widget.</summary>
    public static WidgetUiDefinition Ui(ProjectScope projectScope)
    {
        return new WidgetUiDefinition
        {
            Key = "BaseModel::GroupWidget",
            Create = setup => new GroupWidget(projectScope, setup)
        };
    }

    /// <summary>
    /// A missing or hidden owner leaves the view with a null owner rather than failing
    /// construction.
    /// </summary>
    private GroupWidget(ProjectScope projectScope, WidgetSetup setup)
    {
        _data = Read(setup.Data);
        RootEntity? owner = null;
        if (setup.ObjIdOrNull is Guid objId)
        {
            ObjLookup<RootEntity> lookup = setup.Session.LookupObj<RootEntity>(objId);
            if (lookup.Presence == ObjPresence.Present) owner = lookup.Value;
        }

        _view = new BlockLayoutView(owner, projectScope, setup.Session, this);
    }

    /// <summary>
    /// A group with no stored layout starts as an empty block list.
    /// </summary>
    string ILayoutSource.Json => _data.Layout ?? "[]";

    /// <summary>
    /// Always zero, since the layout lives inside the widget's own data.
    /// </summary>
    int ILayoutSource.Version => 0;

    /// <summary>
    /// A group offers no generated layout variants.
    /// </summary>
    List<LayoutData> ILayoutSource.Generated() => new List<LayoutData>();

    /// <summary>
    /// Storing only marks the data changed; the write happens when the next Draw or DrawOptions
    /// returns TakeChanges.
    /// </summary>
    void ILayoutSource.Store(string json)
    {
        _data.Layout = json;
        _changed = true;
    }

    /// <summary>Draws the title bar and the embedded layout, filling the available height.</summary>
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // The embedded view follows the canvas mode each frame; leaving edit mode through the
        // canvas cancels the group's own edit.
        if (context.IsEditMode && !_view.IsEditMode)
            _view.EnterEditMode(context.EditSession);
        else if (!context.IsEditMode && _view.IsEditMode)
            _view.CancelEdit();

        using (gui.Node().Width(Size.Expand()).MinHeight(context.AvailableHeight).Enter())
        {
            gui.DrawSdBackgroundRect(6f).SolidColor(Colors.SurfaceSubtle);

            using (gui.Node().Width(Size.Expand()).Height(30).PaddingX(12).ContentAlignY().Enter())
            {
                // Divider along the bottom edge of the title bar.
                gui.DrawRect(gui.CurrentNode.Rect.BottomCenter, gui.CurrentNode.Rect.Width, 1f, Colors.Divider);
                gui.SetTextSize(13f);
                gui.SetTextColor(Colors.TextLabel);
                gui.SetTextFont(Fonts.FontSemiBold);
                gui.DrawText(_data.Name);
            }

            using (gui.Node().Width(Size.Expand()).Padding(2).Enter())
            {
                _view.DrawEmbedded(gui, context.Columns, context.Selected);
            }
        }

        // Layout edits made while drawing are handed out in the same frame's result.
        return TakeChanges();
    }

    /// <summary>The options panel: the group's name.</summary>
    public WidgetResult DrawOptions(Gui gui)
    {
        using (gui.EnterLabeledRow(UiText.Name))
        {
            Control<string> name = gui.TextInput(_data.Name, new TextInputOptions { Width = Size.Expand(), MinWidth = 0f });
            if (name.Changed)
            {
                _data.Name = name.Value;
                _changed = true;
            }
        }

        return TakeChanges();
    }

    public bool FocusField(Guid fieldId) => _view.FocusField(fieldId);

    public void Dispose() => _view.Dispose();

    /// <summary>Hands pending changes out as a save result, once.</summary>
    private WidgetResult TakeChanges()
    {
        // Returning None when nothing changed keeps every frame from producing a save.
        if (!_changed) return WidgetResult.None;
        _changed = false;
        return WidgetResult.Save(JsonSerializer.Serialize(_data, CompactJson.Options));
    }

    /// <summary>
    /// Reads the persisted shape; empty data or data that reads as nothing yields a
    /// fresh group.
    /// </summary>
    public static GroupData Read(string data) =>
        string.IsNullOrEmpty(data)
            ? new GroupData()
            : SafeJson.Deserialize<GroupData>(data.AsSpan(), CompactJson.Options).Value
              ?? new GroupData();
}
