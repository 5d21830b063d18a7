using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// Pick objects of a chosen type for a reference field of an object, found by search. For a link, objects already
/// linked are in the selection from the start, so the same picking loop adds to the set and removes from it; the
/// link is one ASO entry per picked object, written on save.
internal sealed partial class ReferencePickerPanel : IPanel, IDisposable
{
    /// How many link chips the footer shows before the rest are summed up in the "+n" toggle.
    const int ShownChips = 3;

    readonly ProjectScope _projectScope;
    readonly RootEntity _owner;
    readonly ReferenceField _field;
    readonly string _title;
    readonly ObjectSearchBar _search;
    readonly ObjectSet _results = new();
    readonly ObjectList _list = new();
    readonly HashSet<Guid> _linked = [];
    readonly TaskCompletionSource _done = new();

    ReferencePickerPanel(ProjectScope projectScope, RootEntity owner, ReferenceField field, EntityDefinition type)
    {
        _projectScope = projectScope;
        _owner = owner;
        _field = field;
        _search = new ObjectSearchBar(type.Id);
        if (field.RefType == RefType.Multiple)
        {
            _title = UiText.EditReference(field.Label);
            _list.Mode = ObjectListMode.Multi;
            // The stored links are kept apart from the selection so the footer can count what was
            // added and removed against them.
            foreach (var linked in owner.DbSession.GetAsoValues(owner.ObjId, field.Id)) _linked.Add(linked);
            _list.Selection.Selected.UnionWith(_linked);
        }
        else
        {
            _title = UiText.PickEntity(field.Label);
            _list.Mode = ObjectListMode.Single;
            // Guid.Empty stands for no current target.
            _list.Current = owner.DbSession.GetSingleAsoValue(owner.ObjId, field.Id) ?? Guid.Empty;
        }
        _search.RequestFocus();
        _search.Search(_results);
    }

    /// Opens the picker as a popup for a declared reference of the owning object.
    /// Completes when it closes.
    public static Task Open(ProjectScope projectScope, RootEntity owner, ReferenceField field, EntityDefinition type)
    {
        var panel = new ReferencePickerPanel(projectScope, owner, field, type);
        projectScope.PluginScope.Popups.Open(new PanelPopup(panel) { Width = Size.Pixels(760), Height = Size.Pixels(600), GrayBackground = false });
        return panel._done.Task;
    }

    private bool Multiple => _list.Mode == ObjectListMode.Multi;

    public void DrawGui(Gui gui, bool focused)
    {
        var session = _projectScope.Session;
        var type = _search.Type(session.ModelCollection);

        var result = false;
        using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).PaddingX(20).PaddingY(10).Gap(10).Enter())
        {
            ObjectSearchInput input;
            using (gui.Node().Width(Size.Expand()).FlowX().Gap(5).Enter())
            {
                input = _search.Draw(gui, session, _results);
                if (!type.IsAbstract) DrawNew(gui, type);
            }
            _search.DrawFilters(gui, session, _results);
            if (_search.ShowsNothing) _search.DrawEmptyState(gui, _results);
            else result = _list.Draw(gui, session, type, _results, input.Move, input.Activate);
        }

        // For links an activation saves the whole selection; for a single reference it picks the
        // anchored object straight away.
        if (result && Multiple) Save();
        else if (result) Pick(_list.Selection.Anchor);

        if (Multiple) DrawSelectionFooter(gui);
        else DrawCurrentFooter(gui);
    }

    void DrawCurrentFooter(Gui gui)
    {
        using var footer = gui.EnterPopupFooter();
        gui.SetTextColor(Colors.TextHint);
        gui.DrawText(UiText.Current);

        if (_list.Current == Guid.Empty)
        {
            gui.DrawText(UiText.None);
            return;
        }
        // Clearing the current chip picks Guid.Empty, which stands for removing the target.
        if (ChipBox.ObjectChip(gui, _projectScope.Session, _list.Current, true))
            Pick(Guid.Empty);
    }

    void DrawSelectionFooter(Gui gui)
    {
        using var footer = gui.EnterPopupFooter();
        var selected = _list.Selection.Selected;

        var removed = Guid.Empty;
        using (gui.Node().Width(Size.Expand()).FlowX().Gap(4).ContentAlignY().Enter())
        {
            gui.SetClipRect(gui.CurrentNode.Rect);
            var shown = 0;
            foreach (var id in selected)
            {
                // Stops after ShownChips chips; the rest are reachable only through the "+n"
                // toggle.
                if (shown++ == ShownChips) break;
                if (ChipBox.ObjectChip(gui, _projectScope.Session, id, true)) removed = id;
            }
            // At most one chip is removed per frame; a removal from the overflow popup replaces
            // one from the visible chips.
            if (selected.Count > ShownChips)
                if (DrawMore(gui, selected.Count - ShownChips) is { } render)
                    removed = render;
        }
        // Removed only after the loop, since the set cannot change while it is being enumerated.
        // Guid.Empty marks no removal.
        selected.Remove(removed);

        // Example: linked {A, B}, selected {B, C} gives one added and one removed, so the hint
        // shows and Save is enabled.
        var added = 0;
        foreach (var id in selected)
            if (!_linked.Contains(id)) added++;
        var removedCount = 0;
        foreach (var id in _linked)
            if (!selected.Contains(id)) removedCount++;

        if (added + removedCount > 0)
        {
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.PickChanges(added, removedCount));
        }
        if (GuiControls.Button(gui, UiText.Cancel, false)) Close();
        // Save stays disabled while the selection matches the stored links.
        if (GuiControls.Button(gui, UiText.Save, true, added + removedCount == 0)) Save();
    }

    /// The toggle behind the footer's "+n": the overflow rendered in a popup, each removable in place.
    Guid? DrawMore(Gui gui, int hidden)
    {
        Guid? render = null;
        var toggle = ControlCore.GetPopup(gui);
        using (gui.Node().Height(20).PaddingX(8).ContentAlignY().Enter())
        {
            var node = gui.CurrentNode;
            var interactable = node.GetInteractable();
            gui.DrawSdBackgroundRect(3f).SolidColor(interactable.OnHover() ? Colors.SurfaceActive : Colors.SurfaceHover);
            if (interactable.OnHover()) gui.SetCursor(PgCursor.Pointer);
            if (interactable.OnClick()) toggle.Toggle();
            gui.SetTextSize(12f);
            gui.SetTextColor(Colors.TextSecondary);
            gui.DrawText(UiText.MoreCount(hidden));

            // Returning from inside the node is fine: the using blocks still close the node before
            // the method returns.
            if (!toggle.IsOpen()) return null;
            using var popup = toggle.Enter(PopupPlacement.Anchored(node, 0, 0, 0, 1).Offset(0, -4));
            using var panel = gui.Node().MaxWidth(360).Padding(10).FlowX().Wrap().Gap(4).Enter();
            GuiControls.DrawPopupBackgroundBorderAndShadow(gui, gui.CurrentNode);
            var shown = 0;
            // Skips the first ShownChips in the same enumeration order the footer used, so each
            // chip appears in only one place.
            foreach (var id in _list.Selection.Selected)
                if (shown++ >= ShownChips && ChipBox.ObjectChip(gui, _projectScope.Session, id, true))
                    render = id;
        }
        return render;
    }

    /// The "New" button beside the search: creates an object of the searched type, then picks it, or for a link
    /// adds it to the selection.
    void DrawNew(Gui gui, EntityDefinition type)
    {
        var canCreate = Access.CanCreate(_projectScope.Session, type.Id);
        if (!gui.IconButtonText(Icons.Plus, UiText.New,
                canCreate ? default : new Tooltip(BaseModelText.MayNotCreateType), !canCreate))
            return;
        ClientData.Run(UiText.NewEntity(type.Label), async () =>
        {
            // A cancelled creation leaves the picker as it was.
            if (await ClientData.PickCreateObject(type, new CreationContext()) is not { } created) return;
            if (Multiple) _list.Selection.Selected.Add(created.ObjId);
            else Pick(created.ObjId);
        });
    }

    /// Sets the single reference to the target, Guid.Empty clearing it, and closes.
    void Pick(Guid target)
    {
        _owner.DbSession.SetSingleAso(_owner.ObjId, _field.Id, target == Guid.Empty ? null : target, _field.OtherId);
        Close();
    }

    /// Writes the link's changes against the stored links, one ASO entry per picked object, and closes.
    void Save()
    {
        var selected = _list.Selection.Selected;
        foreach (var id in selected)
            if (!_linked.Contains(id)) _owner.DbSession.LinkAso(_owner.ObjId, _field.Id, id, _field.OtherId);
        foreach (var id in _linked)
            if (!selected.Contains(id)) _owner.DbSession.UnlinkAso(_owner.ObjId, _field.Id, id, _field.OtherId);
        Close();
    }

    void Close()
    {
        _done.TrySetResult();
        _projectScope.PluginScope.Popups.Close(this);
    }

    /// <summary>
    /// Lets the awaiting caller resume however the popup was closed; completing twice is ignored.
    /// </summary>
    public void Dispose() => _done.TrySetResult();

    public string GetTitle() => _title;

    public string GetIcon() => Icons.Search;

    public string GetUri() => "pick";
}
