using System.Numerics;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Ui;
using Torridor.Client.AppLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.Shared.Ui;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime.Ui;

/// <summary>
///     The arrangement of <see cref="TabPanel"/>s inside a window, split arbitrarily.
/// </summary>
sealed class Workspace
{
    /// <summary>
    ///     The ratio a new split's panes start at.
    /// </summary>
    public const float DefaultSplitRatio = 0.5f;

    /// <summary>
    /// Interaction flags on a panel's children that also focus the panel, in addition to a pointer
    /// press.
    /// </summary>
    const Interactions ActivateTabPanelInteractions = (Interactions)3148291;

    readonly ProjectScope _projectScope;

    public SplitItem Root;
    public TabPanel Focused;
    public TabDrag? TabDrag;
    public bool Dirty;

    /// <summary>
    ///     The point directional focus navigation measures from; it is kept while it stays within the
    ///     focused panel and otherwise restarts at the panel's center.
    /// </summary>
    Vector2 _focusAnchor;

    /// <summary>
    ///     The <see cref="TabPanel"/>'s current URI as last saved to the layout file.
    /// </summary>
    string? _savedFocusedUri;

    /// <summary>
    ///     The <see cref="TabPanel"/>'s current URI being waited on while it may change again, and when
    ///     that URI was first seen there.
    /// </summary>
    string? _seenFocusedUri;
    float _seenFocusedUriAt;

    public Workspace(ProjectScope projectScope, SplitItem root)
    {
        _projectScope = projectScope;
        Root = root;
        Focused = FirstTabPanel(root);
        _savedFocusedUri = _seenFocusedUri = Focused.CurrentLocation()?.Uri;
    }

    /// <summary>
    ///     Whether the workspace, <see cref="Split"/>'s, <see cref="TabPanel"/>'s state, or
    ///     <see cref="Split"/>'s ratios have changed, used to save to the file.
    /// </summary>
    public bool PollChanges()
    {
        // The non-short-circuit | makes every node clear its flags even after a change has been
        // found.
        var ownDirty = PollChanges(Root) | Dirty;
        Dirty = false;
        return ownDirty;
    }

    /// <summary>
    ///     Whether <paramref name="uri"/> (the <see cref="TabPanel"/>'s current URI) is settled enough to
    ///     be saved - it needs to exist for a full second without anything else changing it.
    /// </summary>
    public bool PollFocusedUriSettled(Gui gui, string? uri)
    {
        if (uri == _savedFocusedUri)
            return false;
        if (uri != _seenFocusedUri)
        {
            _seenFocusedUri = uri;
            _seenFocusedUriAt = gui.Time.Elapsed;
        }
        // Example: a URI first seen at 4.2 s becomes settled at 5.2 s; until then a redraw is
        // requested for that time.
        if (gui.Time.Elapsed < _seenFocusedUriAt + 1f)
        {
            gui.RequestFrameIn(_seenFocusedUriAt + 1f - gui.Time.Elapsed);
            return false;
        }
        return true;
    }

    public void FocusedUriSaved(string? uri) => _savedFocusedUri = uri;

    static bool PollChanges(SplitItem splitItem)
    {
        if (splitItem.TabPanel is { } tabPanel)
        {
            var changed = tabPanel.StateChanged;
            tabPanel.StateChanged = false;
            return changed;
        }

        var split = splitItem.Split!;
        var ratio = split.SplitState.Ratio;
        // A ratio counts as changed only once it equals the last frame's value, meaning the drag
        // has stopped, and it differs from the saved value.
        var changedRatio = ratio == split.PreviousRatio && ratio != split.SavedRatio;
        split.PreviousRatio = ratio;
        return PollChanges(split.First) | PollChanges(split.Second) | changedRatio;
    }

    /// <summary>
    ///     Removes <see cref="TabPanel"/>s without tabs, giving their place to their sibling.
    /// </summary>
    public void RemoveEmptyTabPanels()
    {
        // Search again from the root after each removal, because LastTabClosed restructures the
        // tree.
        while (FindTabPanel(Root, x => x.TabCount == 0) is { } tabPanel)
            LastTabClosed(tabPanel);
    }

    /// <summary>
    ///     Draws the root <see cref="SplitItem"/> and all of its children.
    /// </summary>
    public void Draw(Gui gui, bool hasFocus) => DrawSplitItem(gui, Root, hasFocus);

    void DrawSplitItem(Gui gui, SplitItem splitItem, bool hasFocus)
    {
        using var _ = gui.Node(Size.Expand()).FlowX().Enter();
        // Stored for directional focus navigation, which reads last frame's rectangles.
        splitItem.Rect = gui.CurrentNode.Rect;

        if (splitItem.TabPanel is not { } tabPanel)
        {
            var split = ResizableSplit.Create(gui, splitItem.Split!.Axis, ref splitItem.Split.SplitState, true,
                new ResizableSplitOptions
                {
                    HandleWidth = 10,
                    MinPrimaryWidth = 100,
                    MinSecondaryWidth = 100,
                    ControlledSide = ResizableSplitSide.Primary,
                    HandleColor = PgColor.TransparentWhite,
                    HandleHoverColor = Colors.Divider,
                });

            using (split.Primary.Enter())
                DrawSplitItem(gui, splitItem.Split.First, hasFocus);

            if (split.ShouldDrawHandle)
                split.DrawHandle(gui, ref splitItem.Split.SplitState);

            using (split.Secondary.Enter())
                DrawSplitItem(gui, splitItem.Split.Second, hasFocus);
        }
        else
        {
            using (gui.EnterDataScope(splitItem.Id))
            {
                // Keyed by the panel's id too, so a panel moved into another's place in the tree
                // doesn't read that one's click or keys as its own.
                var interactable = gui.CurrentNode.GetInteractable(splitItem.Id).PassThroughPropagation();
                if (interactable.OnPointerDown() || interactable.OnChildAny(ActivateTabPanelInteractions))
                    Focused = tabPanel;
            }

            // Panels other than the focused one are drawn slightly dimmed.
            if (tabPanel != Focused)
            {
                // Setting the blend colour here tints the panel's draw that follows.
                const float blend = 0.98f;
                gui.SetBlendColor(new PgColor(blend, blend, blend));
            }

            var drawResult = tabPanel.Draw(gui, splitItem.Id, TabDrag, hasFocus && tabPanel == Focused);
            if (drawResult.Split is { } axis)
                Split(tabPanel, axis);
            if (drawResult.DragTab is { } dragTab)
                BeginTabDragAfterFrame(tabPanel, dragTab, drawResult.DragGrabOffset);
        }
    }

    /// <summary>
    ///     Starts dragging a tab of <paramref name="tabPanel"/> after the current frame finishes drawing.
    /// </summary>
    void BeginTabDragAfterFrame(TabPanel tabPanel, Tab tab, Vector2 grabOffset)
    {
        // Deferred so the tree isn't changed while it is being drawn.
        _projectScope.ManagedGui.RunAfterFrame(() => BeginTabDrag(tabPanel, tab, grabOffset));
    }

    void BeginTabDrag(TabPanel tabPanel, Tab tab, Vector2 grabOffset)
    {
        var originIndex = tabPanel.IndexOfTab(tab);
        // A second drag is declined, as is a tab that has already left the panel.
        if (TabDrag is not null || originIndex < 0)
            return;
        TabDrag = new TabDrag
        {
            Tab = tab,
            OriginPanel = tabPanel,
            OriginIndex = originIndex,
            GrabOffset = grabOffset,
            AttachedPanel = tabPanel,
        };
    }

    /// <summary>
    ///     Advances the tab drag one frame, ending it once the primary button is released.
    /// </summary>
    public void UpdateTabDrag(Gui gui)
    {
        if (TabDrag is not { } drag)
            return;
        if (!gui.Input.OnMouseHold(MouseButtons.Primary))
        {
            // Release ends the drag after this frame, whose panels find the drop zone under the
            // release (a drag begun in the last frame has none yet); the payload is dropped first
            // so drop targets see it before the tab moves.
            gui.DragAndDrop.DropPayload<TabDragPayload>();
            UpdateActiveTabDrag(gui, drag);
            _projectScope.ManagedGui.RunAfterFrame(() => EndTabDrag(drag));
            return;
        }

        UpdateActiveTabDrag(gui, drag);
    }

    void UpdateActiveTabDrag(Gui gui, TabDrag drag)
    {
        drag.DropPanel = null;

        var mouse = gui.Input.MousePosition;
        // The panel whose tab bar row is under the pointer, if any.
        var attachedPanel = FindTabPanel(Root, x => x.TabBarRowRect.Contains(mouse));
        // Nothing changes while the pointer stays over the same panel or stays off all panels, so
        // InsertIndex is kept.
        if (attachedPanel == drag.AttachedPanel)
            return;

        drag.AttachedPanel = attachedPanel;
        if (attachedPanel is not null && attachedPanel != drag.OriginPanel)
            drag.InsertIndex = attachedPanel.InsertIndexAt(mouse.X);
    }

    void EndTabDrag(TabDrag drag)
    {
        TabDrag = null;

        // An edge or center drop zone takes priority over the tab-bar position.
        if (drag.DropPanel is { } dropPanel)
        {
            drag.OriginPanel.DetachTab(drag.Tab);
            if (drag.DropZone == TabPanel.DropZone.Center)
            {
                dropPanel.AttachTab(drag.Tab, dropPanel.TabCount);
                Focused = dropPanel;
            }
            else
            {
                var axis = drag.DropZone is TabPanel.DropZone.Left or TabPanel.DropZone.Right
                    ? Axis.Horizontal
                    : Axis.Vertical;
                // The dropped panel goes on the side with the lower index, so left and above.
                var newPanelFirst = drag.DropZone is TabPanel.DropZone.Left or TabPanel.DropZone.Top;
                SplitWith(dropPanel, new TabPanel(_projectScope, drag.Tab), axis, newPanelFirst);
            }
            return;
        }

        // Released over its own bar, the tab is left in its place.
        if (drag.AttachedPanel == drag.OriginPanel)
            return;

        drag.OriginPanel.DetachTab(drag.Tab);
        if (drag.AttachedPanel is null)
        {
            // Dropped over no panel, the tab goes back to its original index.
            drag.OriginPanel.AttachTab(drag.Tab, drag.OriginIndex);
        }
        else
        {
            drag.AttachedPanel.AttachTab(drag.Tab, drag.InsertIndex);
            Focused = drag.AttachedPanel;
        }
    }

    /// <summary>
    ///     Draws the tab being dragged if it exists.
    /// </summary>
    public void DrawTabDragOverlay(Gui gui)
    {
        if (TabDrag is not { } drag)
            return;

        // Set every frame while dragging, so other drop targets can see which tab is being
        // dragged.
        gui.DragAndDrop.SetPayload("torridor-tab", new TabDragPayload { TabId = drag.Tab.Id });

        // Over a panel's tab bar row the tab is shown by that panel.
        if (drag.AttachedPanel is not null)
            return;

        using var floating = gui.EnterDataAndStateScope("detached tab", gui.State.BaseState);
        gui.SetZIndex(ZIndexes.Menu);

        const float height = 30f;
        using var tabRect = gui.Node()
            .Name("dragged-tab")
            .Height(height)
            .PaddingLeft(10)
            .PaddingRight(3)
            .FlowX()
            .Gap(10)
            .ContentAlignY(0.5f)
            .PositionRelativeToRoot()
            .SelfOffset(gui.Input.MousePosition - drag.GrabOffset)
            .Enter();
        TabPanel.DrawFloatingTabBackground(gui);
        TabPanel.DrawTabLabel(gui, drag.Tab, _projectScope.Panels?.Find(drag.Tab.Id), true);

        // The close cross has nothing to act on while floating, but its slot is kept so the draw is the
        // same as on the bar.
        using (gui.Node(20f, 20).Enter())
            Icons.DrawCross(gui, gui.CurrentNode.Rect.Center, 8f, 0.5f, gui.State.TextColor);
    }

    /// <summary>
    ///     Finds the <see cref="Tab"/> with <paramref name="tabId"/> in any <see cref="TabPanel"/>.
    /// </summary>
    public (TabPanel TabPanel, Tab Tab)? FindTab(Guid tabId)
    {
        if (FindTabPanel(Root, x => x.HasOpenTab(tabId)) is { } tabPanel
            && tabPanel.TabById(tabId) is { } tab)
            return (tabPanel, tab);
        return null;
    }

    /// <summary>
    ///     Shows <paramref name="location"/>, a previous visit for history navigation, in a
    ///     <see cref="TabPanel"/> - wherever the tab still is, reopening it where it was closed - and
    ///     focuses that panel when it takes the location.
    /// </summary>
    public void GoTo(NavigationLocation location)
    {
        // Prefer the panel holding the tab open, then the one holding it closed, then the focused
        // panel.
        var tabPanel = FindTabPanel(Root, x => x.HasOpenTab(location.TabId))
                       ?? FindTabPanel(Root, x => x.HasClosedTab(location.TabId))
                       ?? Focused;
        if (tabPanel.GoToLocation(location))
            Focused = tabPanel;
    }

    /// <summary>
    ///     Finds the first <see cref="TabPanel"/> that <paramref name="predicate"/> matches.
    /// </summary>
    public static TabPanel? FindTabPanel(SplitItem splitItem, Func<TabPanel, bool> predicate)
    {
        if (splitItem.TabPanel is { } tabPanel)
            return predicate(tabPanel) ? tabPanel : null;

        return FindTabPanel(splitItem.Split!.First, predicate) ?? FindTabPanel(splitItem.Split.Second, predicate);
    }

    public static TabPanel FirstTabPanel(SplitItem splitItem)
    {
        // Takes the First child all the way down, the top-left leaf.
        return splitItem.TabPanel ?? FirstTabPanel(splitItem.Split!.First);
    }

    /// <summary>
    ///     Enumerates all <see cref="TabPanel"/>s.
    /// </summary>
    public IEnumerable<TabPanel> TabPanels() => TabPanels(Root);

    static IEnumerable<TabPanel> TabPanels(SplitItem splitItem)
    {
        if (splitItem.TabPanel is { } tabPanel)
            return [tabPanel];

        return TabPanels(splitItem.Split!.First).Concat(TabPanels(splitItem.Split.Second));
    }

    void ReplaceChild(SplitItem? parent, SplitItem child, SplitItem replacement)
    {
        // Set before the swap, so the replacement's Parent is right even when it becomes the root.
        replacement.Parent = parent;

        if (parent is null)
        {
            // The root split item
            Root = replacement;
        }
        else if (parent.Split!.First == child)
        {
            parent.Split.First = replacement;
        }
        else
        {
            parent.Split.Second = replacement;
        }
    }

    void LastTabClosed(TabPanel tabPanel)
    {
        // The only panel left gets a new tab instead of being removed
        if (tabPanel.Leaf.Parent is not { } parent)
        {
            tabPanel.OpenPanelInNewTab(PanelUri.PanelFromUri(NewTabPanel.Uri, _projectScope));
            return;
        }

        // The parent split disappears: the sibling takes the parent's place in the grandparent.
        var sibling = parent.Split!.First == tabPanel.Leaf ? parent.Split.Second : parent.Split.First;
        // Closed tabs aren't lost: whichever panel survives gets them, as it already covers their area.
        FirstTabPanel(sibling).AdoptClosedTabs(tabPanel);
        ReplaceChild(parent.Parent, parent, sibling);

        // Focus moves to the sibling's first panel, so it never points at a detached panel.
        if (Focused == tabPanel)
            Focused = FirstTabPanel(sibling);
        Dirty = true;
    }

    /// <summary>
    ///     Divides <paramref name="tabPanel"/> along <paramref name="axis"/>.
    ///     <para/>
    ///     With <paramref name="newTabPanel"/> left null, the new panel opens a new tab.
    /// </summary>
    public void Split(TabPanel tabPanel, Axis axis, TabPanel? newTabPanel = null)
    {
        newTabPanel ??= new TabPanel(_projectScope, [NewTabPanel.Uri]);
        SplitWith(tabPanel, newTabPanel, axis, false);
    }

    /// <summary>
    ///     Divides <paramref name="tabPanel"/> next to <paramref name="direction"/>.
    /// </summary>
    public void Split(TabPanel tabPanel, FocusDirection direction, TabPanel newTabPanel)
    {
        SplitWith(tabPanel, newTabPanel,
            direction is FocusDirection.Left or FocusDirection.Right ? Axis.Horizontal : Axis.Vertical,
            direction is FocusDirection.Left or FocusDirection.Up);
    }

    void SplitWith(TabPanel tabPanel, TabPanel newTabPanel, Axis axis, bool newPanelFirst)
    {
        var splitItem = tabPanel.Leaf;
        var parent = splitItem.Parent;
        var newSplitItem = SplitItem.ForTabPanel(newTabPanel);
        var split = new Split
        {
            First = newPanelFirst ? newSplitItem : splitItem,
            Second = newPanelFirst ? splitItem : newSplitItem,
            Axis = axis,
            SplitState = new ResizableSplitState(DefaultSplitRatio),
            SavedRatio = DefaultSplitRatio,
            PreviousRatio = DefaultSplitRatio,
        };

        ReplaceChild(parent, splitItem, SplitItem.ForSplit(split));
        // The new panel always takes focus, whether it came from a split command or from a drop.
        Focused = newTabPanel;
        Dirty = true;
    }

    public TabPanel? GetTabPanelInDirection(FocusDirection direction)
    {
        var source = Focused.Leaf;

        // Moving left or right keeps the anchor's height while it lies within the focused panel, and
        // moving up or down its horizontal position; otherwise it restarts at the panel's center.
        if (direction is FocusDirection.Left or FocusDirection.Right)
        {
            // Keeping the anchor lets repeated moves follow a straight line across panels of
            // different sizes.
            if (_focusAnchor.Y < source.Rect.Top || _focusAnchor.Y > source.Rect.Bottom)
                _focusAnchor.Y = source.Rect.Center.Y;
        }
        else if (_focusAnchor.X < source.Rect.Left || _focusAnchor.X > source.Rect.Right)
            _focusAnchor.X = source.Rect.Center.X;

        var best = default(SplitItem);
        var bestGap = 0f;
        var bestOffset = 0f;
        FindNeighbour(Root, source, direction, _focusAnchor, ref best, ref bestGap, ref bestOffset);
        return best?.TabPanel;
    }

    public void FocusTabPanelInDirection(FocusDirection direction)
    {
        if (GetTabPanelInDirection(direction) is not { } tabPanel)
            return;

        Focused = tabPanel;
    }

    static void FindNeighbour(
        SplitItem splitItem,
        SplitItem source,
        FocusDirection direction,
        Vector2 anchor,
        ref SplitItem? best,
        ref float bestGap,
        ref float bestOffset)
    {
        if (splitItem.TabPanel is not { } tabPanel)
        {
            FindNeighbour(splitItem.Split!.First, source, direction, anchor, ref best, ref bestGap, ref bestOffset);
            FindNeighbour(splitItem.Split.Second, source, direction, anchor, ref best, ref bestGap, ref bestOffset);
            return;
        }

        if (splitItem == source)
            return;

        var sourceRect = source.Rect;
        var rect = splitItem.Rect;

        // engaged is the gap between the panels in the direction of travel, overlap their shared stretch
        // across it, and offset how far the anchor lies outside the candidate's stretch (0 when within).
        float engaged;
        float overlap;
        float offset;
        switch (direction)
        {
            case FocusDirection.Up:
                engaged = sourceRect.Top - rect.Bottom;
                overlap = Math.Min(sourceRect.Right, rect.Right) - Math.Max(sourceRect.Left, rect.Left);
                offset = DistanceToSpan(anchor.X, rect.Left, rect.Right);
                break;
            case FocusDirection.Down:
                engaged = rect.Top - sourceRect.Bottom;
                overlap = Math.Min(sourceRect.Right, rect.Right) - Math.Max(sourceRect.Left, rect.Left);
                offset = DistanceToSpan(anchor.X, rect.Left, rect.Right);
                break;
            case FocusDirection.Left:
                engaged = sourceRect.Left - rect.Right;
                overlap = Math.Min(sourceRect.Bottom, rect.Bottom) - Math.Max(sourceRect.Top, rect.Top);
                offset = DistanceToSpan(anchor.Y, rect.Top, rect.Bottom);
                break;
            default:
                engaged = rect.Left - sourceRect.Right;
                overlap = Math.Min(sourceRect.Bottom, rect.Bottom) - Math.Max(sourceRect.Top, rect.Top);
                offset = DistanceToSpan(anchor.Y, rect.Top, rect.Bottom);
                break;
        }

        // Slightly negative would mean the panels overlap, which never happens for panels in this
        // workspace but its layout rectangles are computed, not guaranteed against float rounding.
        if (engaged < -1f || overlap <= 0f)
            return;

        // Gaps within 0.5 are treated as a tie, and the candidate nearer the anchor wins;
        // otherwise the smaller gap wins.
        if (best is null || engaged < bestGap - 0.5f || engaged < bestGap + 0.5f && offset < bestOffset)
        {
            best = splitItem;
            bestGap = engaged;
            bestOffset = offset;
        }
    }

    static float DistanceToSpan(float value, float min, float max)
    {
        if (value < min)
            return min - value;
        if (value > max)
            return value - max;
        return 0f;
    }

    public void Open(RootEntity obj, OpenOptions options = default)
    {
        Open(PanelUri.ObjectUri(obj.ObjId, options.FocusField), options.Mode);
    }

    /// <summary>
    ///     Opens <paramref name="uri"/> according to <paramref name="mode"/>.
    ///     <para/>
    ///     For <see cref="OpenMode.Tab"/>, a tab that can already show it is used first.
    /// </summary>
    public void Open(string uri, OpenMode mode = OpenMode.Tab)
    {
        if (mode == OpenMode.Tab)
        {
            // The focused panel gets the first chance, so focus only moves when another panel
            // already shows the URI.
            if (Focused.TryShowUri(uri))
                return;
            if (FindTabPanel(Root, x => x != Focused && x.TryShowUri(uri)) is { } tabPanel)
            {
                Focused = tabPanel;
                return;
            }
        }

        Focused.OpenUri(uri, mode);
    }
}
