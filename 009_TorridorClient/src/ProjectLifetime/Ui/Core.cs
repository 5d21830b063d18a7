/*
 * Keeps a project's sidebar: an ordered list of panel entries, a vertical bar of icon buttons that
 * can be reordered by dragging, and the body of the active entry's panel. DrawBar draws each
 * button, swaps entries while one is dragged, and returns the active button's rect so
 * DrawActivePanel can merge that button and the panel body into one rounded island. Clicks change
 * Active only after the frame through ManagedGui. Both a selection change and a finished drop set
 * Dirty, which PollChanges reads and clears. CaptureFrom copies Uri, title and icon back from live
 * panel instances.
 */
#region
using System.Numerics;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.Client.PluginLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.Shared.Ui;
using Torridor.Core;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
#endregion
namespace Torridor.Client.ProjectLifetime.Ui;
#region
/// <summary>
/// Key is used for the data scope and the drag reorder, while Id, fresh for each instance, looks up
/// the entry's live panel.
/// </summary>
internal sealed class SidePanelEntry
{
    public required int Key;
    public readonly Guid Id    = Guid.NewGuid();
    public string      Title = "";
    public string      Icon  = Icons.Default;
    public required string Uri;
}
#endregion
internal sealed class Sidebar
{
    private DragReorder<int> _reorder = new() { Vertical = true };
    private readonly ProjectScope _projectScope;
    private readonly ManagedGui _managedGui;

    public Sidebar(ProjectScope projectScope)
    {
        _projectScope = projectScope;
        _managedGui = projectScope.ManagedGui;
        // Starts with two entries keyed 0 and 1, and the first one is active.
        Entries =
        [
            new SidePanelEntry { Key = 0, Uri = SearchPanel.Uri },
            new SidePanelEntry { Key = 1, Uri = NavigationPanel.Uri },
        ];
        Active = Entries[ 0 ];
    }

    public List<SidePanelEntry>      Entries;
    public SidePanelEntry            Active;
    public bool                      Dirty;
    public bool                      HasFocus;
    public ResizableSplitState       SplitState = new(0.25f);

    /// <summary>
    /// Yields null while the scope has no Panels yet, as well as when Get finds nothing.
    /// </summary>
    private IPanel? LivePanel(SidePanelEntry entry)
        => _projectScope.Panels?.Get(entry.Id, entry.Uri);

    /// <summary>
    /// Entries with no matching instance in panels keep their stored Uri, title and icon.
    /// </summary>
    public void CaptureFrom(PanelInstances panels)
    {
        foreach (var entry in Entries)
        {
            if (panels.Find(entry.Id) is not { } p) continue;
            entry.Uri = p.GetUri();
            entry.Title = p.GetTitle();
            entry.Icon = p.GetIcon();
        }
    }

    /// <summary>
    /// Read-and-clear: after a drop the first call returns true and the next returns false, so each
    /// change is reported once.
    /// </summary>
    public bool PollChanges()
    {
        var d = Dirty;
        Dirty = false;
        return d;
    }

    public PgRect DrawBar(Gui gui)
    {
        var visibleRect = new PgRect();

        using (gui.Node()
                   .Name("sidebar-bar")
                   .Padding(10)
                   .PaddingLeft(5)
                   .PaddingTop(30)
                   .PaddingRight(0)
                   .Gap(0)
                   .Height(Size.Expand())
                   .Enter())
        {
            var innerRect = gui.CurrentNode.ComputeInnerRect();
            // One rect for each entry, in the same order as Entries, so TrySwap can compare the
            // drag rect with each slot.
            var itemRects = gui.Storage.Scratch.PushArray<PgRect>(Entries.Count);
            int i;

            for (var index = 0; index < Entries.Count; index++)
            {
                var entry = Entries[ index ];
                using (gui.EnterDataScope(entry.Key))
                {
                    itemRects[ index ] = DrawItem(gui, entry, innerRect);
                }

                if (entry == Active)
                {
                    // While the active button is dragged, the panel island follows the drag rect
                    // instead of the button's slot.
                    visibleRect = _reorder.IsDragging(entry.Key)
                        ? _reorder.Rect
                        : itemRects[ index ];
                }
            }
            if (_reorder.Dragged is { } d)
            {
                DragReorder.TrySwap(Entries, IndexOfEntry(d),
                    _reorder.Rect, itemRects.AsSpan(), out i);
            }
            // Clearing Dropped here marks the sidebar dirty once for each drop, not once for each
            // frame.
            if (_reorder.Dropped)
            {
                _reorder.Dropped = false;
                Dirty = true;
            }

            // Fills the remaining height under the buttons.
            gui.Node().Height(Size.Expand());
        }

        return visibleRect;
    }

    /// <summary>
    /// Draws the active entry's panel on one island with its bar button, at <paramref name="buttonRect"/>
    /// (empty when the button is not drawn).
    /// </summary>
    public void DrawActivePanel(Gui gui, PgRect buttonRect, bool focused)
    {
        // Active becomes null when the active button is clicked again; nothing is drawn then.
        if (Active is not { } entry) return;

        using (gui.Node(Size.Expand()).Name("sidebar-panel").Enter())
        {
            var bodyRect = gui.CurrentNode.Rect;
            var island = SdShape.RectangleRounded(bodyRect.Size, PanelRadius).Move(bodyRect.Center);
            // A zero-width rect means no button, so only the body is drawn; otherwise the two are
            // blended with PanelRadius.
            if (buttonRect.Width > 0)
                island = island.SmoothUnion(SdShape.RectangleRounded(buttonRect.Size, PanelRadius).Move(buttonRect.Center), PanelRadius);
            gui.DrawUiIsland(island);

            using (gui.EnterStateScope())
            {
                // Clips to the body alone, so panel content cannot spill into the merged button
                // area.
                gui.SetClipShape(bodyRect.Center, SdShape.RectangleRounded(bodyRect.Size, PanelRadius));
                if (_projectScope.Panels is null)
                    PanelHost.DrawPlaceholder(gui, UiText.LoadingDots);
                else
                    PanelHost.Draw(gui, LivePanel(entry), focused, true, entry.Key);
            }
        }
    }

    const float PanelRadius = 10;

    /// <summary>
    /// Returns -1 when no entry has the key.
    /// </summary>
    private int IndexOfEntry(int key)
    {
        for (var i = 0; i < Entries.Count; i++)
        {
            if (Entries[ i ].Key == key) return i;
        }
        return -1;
    }

    /// <summary>
    /// Deferred so that Active stays the same for the rest of the frame, which the remaining items
    /// and DrawActivePanel still draw with.
    /// </summary>
    private void SetActiveAfterFrame(SidePanelEntry? entry)
        => _managedGui.RunAfterFrame(() =>
        {
            Active = entry!;
            Dirty = true;
        });

    private PgRect DrawItem(Gui gui, SidePanelEntry entry, PgRect barRect)
    {
        // Title and icon are refreshed every frame from the live panel, so CaptureFrom and the bar
        // stay current.
        if (LivePanel(entry) is { } panel)
        {
            entry.Title = panel.GetTitle();
            entry.Icon = panel.GetIcon();
        }

        var layout = gui.Node(40).Name("sidebar-item").ContentAlign(0.5f);
        using (layout.Enter())
        {
            gui.SetZIndex(gui.State.ZIndex + (entry == Active ? 3 : 1));
            var interactable = gui.CurrentNode.GetInteractable();
            var reorderHandled = _reorder.Handle(gui, interactable, layout, entry.Key, barRect);

            gui.AnimateNode(
                gui.CurrentNode, _reorder.IsAnimating(gui) && !reorderHandled);

            // A click on another button selects it; a click on the active button closes the panel
            // unless the click ended a reorder.
            if (interactable.OnClick())
            {
                if (Active != entry)
                {
                    SetActiveAfterFrame(entry);
                }
                else if (!reorderHandled) {
                    SetActiveAfterFrame(null);
                }
            }
            if (interactable.OnHover() && entry != Active)
            {
                gui.DrawSdRect(gui.CurrentNode.Rect.Expand(-4f), 6f)
                    .SolidColor(Colors.SurfaceHover);
            }

            Icons.DrawIcon(gui, entry.Icon, 25);
        }

        // The rect returned here is the one stored in itemRects for swapping and for positioning
        // the island.
        return _reorder.LiftOut(gui, layout, entry.Key);
    }
}
#region
/// <summary>
/// Describes a tab by a fresh Id and a Uri; its title and icon may be null.
/// </summary>
internal sealed class Tab
{
    public Guid    Id    = Guid.NewGuid();
    public string? Title = "";
    public string? Icon  = Icons.Default;
    public required string Uri;
}
#endregion
