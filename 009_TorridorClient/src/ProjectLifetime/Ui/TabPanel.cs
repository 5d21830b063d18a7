/*
 * Keeps the ordered tabs of one split leaf and draws its tab bar and the active tab's body. Each
 * tab is matched by its Id to a panel instance in the project scope's Panels, and its Uri, Title
 * and Icon are snapshots refreshed from that live panel. Draw renders headers, drag previews,
 * drop-zone highlights and open and close animations, and returns a DrawResult for the split tree
 * to act on. Activations and closes triggered while drawing are deferred with RunAfterFrame.
 * Closed tabs are kept with their old index so they can be reopened or navigated back to. Every
 * change sets StateChanged.
 */
using System.Numerics;
using RalnoNia;
using Torridor.Client.AppLifetime;
using Torridor.Client.PluginLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.Shared;
using Torridor.Client.Shared.Ui;
using Torridor.Client.Utility;
using Torridor.Data;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.ProjectLifetime.Ui;

internal class TabPanel
{
    /// <summary>
    /// Center is chosen only when the cursor is at least a quarter of the content width and height
    /// away from every edge; otherwise the nearest edge wins.
    /// </summary>
    internal enum DropZone { Top, Left, Right, Bottom, Center }
    
    /// <summary>
    /// TabGap also sets the new-tab button's top margin, its hover corner radius and the inset of
    /// the drop-zone highlight.
    /// </summary>
    const float TabRadius = 10;
    const float TabGap = 5;

    /// <summary>
    /// Display order of the open tabs. This is not readonly because RestoreTabState replaces the
    /// whole list.
    /// </summary>
    List<Tab> _tabs;
    /// <summary>
    /// Used as a stack: ReopenLastTab takes the last entry, while FindOrReopenTab can remove an
    /// entry from anywhere by tab id.
    /// </summary>
    readonly List<ClosedTabInfo> _closedTabs = [];
    /// <summary>
    /// Idx -1 means no closing animation. T -1 marks an animation that has not been drawn yet, and
    /// its first draw sets T to 0.
    /// </summary>
    ClosingTabInfo _closingTabAnimationInfo;
    /// <summary>
    /// Set by every change to the tabs or the active tab. Nothing in this class sets it back to
    /// false.
    /// </summary>
    public bool StateChanged = false;
    /// <summary>
    /// Consumed by the next Draw that reaches this tab, which starts its open animation and clears
    /// the field.
    /// </summary>
    Tab? newlyOpenTab = null;
    Tab? _activeTab = null;
    /// <summary>
    /// Counts the tabs opened in the background beside the active tab since the active tab last
    /// changed, so they line up in the order they were opened instead of each landing directly
    /// after the active tab.
    /// </summary>
    int _openedBesideActive = 0;
    readonly ProjectScope _projectScope;
    public SplitItem Leaf = null!;
    /// <summary>
    /// Time until which settled headers ease into new slots. Draw sets it to half a second past now
    /// while a drag involves this bar.
    /// </summary>
    float _reorderingUntil;

    /// <summary>
    /// The zone highlighted last frame. When the cursor enters a different zone, the highlight
    /// restarts at half scale (_dropZoneScale 0.5) and eases back up to 1.
    /// </summary>
    DropZone? _hoveredDropZone;
    float _dropZoneScale;

    public TabPanel(ProjectScope projectScope, string[] initialUris)
    {
        _projectScope = projectScope;
        // Each URI becomes a fresh Tab whose title and icon stay empty until CaptureFrom or a draw
        // fills them from the live panel.
        _tabs = initialUris.Select(x => new Tab {Uri = x}).ToList();
        Init();
    }

    public TabPanel(ProjectScope projectScope, Tab tab)
    {
        _projectScope = projectScope;
        _tabs = [tab];
        Init();
    }

    public TabPanel(ProjectScope projectScope, SerializedTabs state)
    {
        _projectScope = projectScope;
        // The list starts empty so that, when the saved state has no tabs, RestoreTabState returns
        // early and Init falls back to a new-tab page.
        _tabs = [];
        RestoreTabState(state);
        Init();
    }

    void Init()
    {
        // Guarantees at least one tab and an active tab. `??=` keeps the active tab that
        // RestoreTabState may have chosen. ResetTabAnimation marks that no closing animation is
        // playing.
        if (_tabs.Count == 0)
            _tabs.Add(new Tab { Uri = NewTabPanel.Uri});
        
        _activeTab ??= _tabs[0];
        ResetTabAnimation();
    }

    public void CreatePanels(PanelInstances panels)
    {
        // Requests each tab's panel by id and URI up front. Draw makes the same call, but only for
        // the active tab.
        foreach (var tab in _tabs)
            panels.Get(tab.Id, tab.Uri);
    }

    public void CaptureFrom(PanelInstances panels)
    {
        // Closed tabs are refreshed as well, so that a reopened tab or a saved state reflects what
        // its panel last showed. Tabs without an instance keep their earlier values.
        foreach (var tab in _tabs.Concat(_closedTabs.Select(x => x.ClosedTab)))
            if (panels.Find(tab.Id) is {} panel)
            {
                tab.Uri = panel.GetUri();
                tab.Title = panel.GetTitle();
                tab.Icon = panel.GetIcon();
            }
    }

    /// <summary>
    /// Null both when Panels is not available yet and when no instance exists under the tab's id.
    /// </summary>
    IPanel? LivePanel(Tab tab) => _projectScope.Panels?.Find(tab.Id);

    /// The uri the tab currently displays — its live panel's uri when one
    /// exists (a panel may move itself to another uri in place), else the
    /// captured uri.
    public string LiveUri(Tab tab) => LivePanel(tab)?.GetUri() ?? tab.Uri;

    /// <summary>
    /// Written during Draw. Draw reads it before writing it, so the drop zones use the previous
    /// frame's tab bar row.
    /// </summary>
    public PgRect TabBarRowRect { get; private set; }
    public int TabCount => _tabs.Count;

    // Header centers in content coordinates, in tab order — drop target lookup
    // for tabs dragged in from another panel.
    readonly List<float> _headerCenters = [];

    public int IndexOfTab(Tab tab) => _tabs.IndexOf(tab);

    /// <summary>
    /// Counts the headers whose center lies left of x. For example, with centers 50, 150 and 250
    /// and x = 160, the result is 2. The centers come from the last draw, so x must be in the same
    /// scrolled content coordinates, and the count is clamped in case tabs were removed since then.
    /// </summary>
    public int InsertIndexAt(float x)
    {
        var index = 0;
        foreach (var center in _headerCenters)
            if (center < x)
                index++;
        return Math.Min(index, _tabs.Count);
    }

    /// Removes a dragged tab from this panel: its panel instance survives, so
    /// the tab can attach to another panel within the same drag.
    public void DetachTab(Tab tab)
    {
        // When the detached tab was active, the tab that slides into its index is activated first,
        // then the previous one. This can leave the panel with no tabs and a null active tab.
        var index = _tabs.IndexOf(tab);
        if (index < 0)
            return;
        _tabs.RemoveAt(index);
        if (tab == _activeTab)
        {
            if (_tabs.ContainsIndex(index))
                SetActiveTab(_tabs[index]);
            else if (_tabs.ContainsIndex(index - 1))
                SetActiveTab(_tabs[index - 1]);
            else
                SetActiveTab(null);
        }
        StateChanged = true;
    }

    public void AttachTab(Tab tab, int index)
    {
        // Clamping lets a caller pass an index taken from a previous frame, or past the end,
        // without it failing.
        _tabs.Insert(int.Clamp(index, 0, _tabs.Count), tab);
        SetActiveTab(tab);
        StateChanged = true;
    }

    /// <summary>
    /// Uses the live URI so the location reflects in-place navigation the panel did on its own.
    /// </summary>
    public NavigationLocation? CurrentLocation()
        => _activeTab is null ? null : new NavigationLocation(_projectScope.ProjectId, _activeTab.Id, LiveUri(_activeTab));

    public bool HasOpenTab(Guid tabId) => _tabs.Any(x => x.Id == tabId);

    public Tab? TabById(Guid tabId) => _tabs.FirstOrDefault(x => x.Id == tabId);

    public bool HasClosedTab(Guid tabId) => _closedTabs.Any(x => x.ClosedTab.Id == tabId);

    public bool GoToLocation(NavigationLocation location)
    {
        // FindOrReopenTab may already reopen or create the tab before the URI check below, so a
        // false result can still leave a tab opened.
        var tab = FindOrReopenTab(location);
        if (tab is null)
            return false;
        // The tab exists but shows something else, so a fresh panel is built from the location's
        // URI and replaces the instance under the same tab id.
        if (LiveUri(tab) != location.Uri)
        {
            if (PanelUri.PanelFromUri(location.Uri, _projectScope) is not { } panel)
                return false;
            tab.Uri = location.Uri;
            _projectScope.Panels?.Set(tab.Id, panel);
        }
        SetActiveTab(tab);
        StateChanged = true;
        return true;
    }

    /// <summary>
    /// Looks first at open tabs, then at closed tabs, which are removed from the history and
    /// reinserted at their old index. If neither matches, it builds a new tab that carries the
    /// location's own id, so later navigation to that id finds it.
    /// </summary>
    Tab? FindOrReopenTab(NavigationLocation location)
    {
        foreach (var tab in _tabs)
            if (tab.Id == location.TabId)
                return tab;
        for (var i = 0; i < _closedTabs.Count; i++)
        {
            if (_closedTabs[i].ClosedTab.Id != location.TabId)
                continue;
            var closed = _closedTabs[i];
            _closedTabs.RemoveAt(i);
            OpenTab(closed.ClosedTab, closed.Idx);
            return closed.ClosedTab;
        }
        if (PanelUri.PanelFromUri(location.Uri, _projectScope) is not { } panel)
            return null;
        var newTab = new Tab { Id = location.TabId, Uri = location.Uri };
        _projectScope.Panels?.Set(newTab.Id, panel);
        OpenTab(newTab);
        return newTab;
    }

    void SetActiveTab(Tab? tab)
    {
        // Reactivating the current tab is a no-op, so it does not reset the background-tab count
        // or force a scroll.
        if (_activeTab == tab)
            return;
        _activeTab = tab;
        _openedBesideActive = 0;
        _scrollActiveTabIntoView = tab is not null;
        StateChanged = true;
    }

    /// <summary>
    /// Only URIs and the active index are saved. Ids, titles, icons and closed tabs are not. An
    /// active index of -1 means no active tab, and RestoreTabState then falls back to index 0.
    /// </summary>
    public SerializedTabs CaptureState()
        => new()
        {
            ActiveTab = _activeTab is null ? -1 : _tabs.IndexOf(_activeTab),
            OpenTabsInOrder = _tabs.Select(LiveUri).ToArray(),
        }; 

    internal enum TabCloseScope
    {
        /// <summary>
        /// Tab closes only the given tab, Others closes every other open tab, and Right closes the
        /// tabs after it in display order.
        /// </summary>
        Tab,
        Others,
        Right
    }

    /// What the tab bar asks of the split tree after drawing.
    internal struct DrawResult
    {
        /// <summary>
        /// Set by the split buttons: Axis.Row for the vertical-split button, Axis.Column for the
        /// horizontal one.
        /// </summary>
        public Axis? Split;
        /// <summary>
        /// Set only when a header drag starts while no drag is in progress. DragGrabOffset is the
        /// grab point relative to the header's top-left corner.
        /// </summary>
        public Tab? DragTab;
        public Vector2 DragGrabOffset;
    }

    void DrawPlus(Gui gui)
    {
        using var plus = gui.Node(20)
            .Name("new-tab")
            .ContentAlign(0.5f)
            .MarginLeft(6)
            .MarginTop(TabGap).Enter();
        var interactable = gui.CurrentNode.GetInteractable();
        // The hover background is drawn before the icon so that the icon sits on top of it.
        if (interactable.OnHover())
            gui.DrawSdBackgroundRect(TabGap).SolidColor(Colors.SurfaceHover);
        if (interactable.OnClick(MouseButtons.Left))
            OpenNewTab();
        Icons.DrawPlusIcon(gui, 11);
    }

    void RestoreTabState(SerializedTabs state)
    {
        // An empty state leaves _tabs empty and _activeTab null, so Init adds the new-tab page. An
        // out-of-range index, for example 5 with three URIs, activates index 0.
        if (state.OpenTabsInOrder.Length == 0)
            return;

        _tabs = state.OpenTabsInOrder.Select(uri => new Tab { Uri = uri }).ToList();
        _activeTab = _tabs[_tabs.ContainsIndex(state.ActiveTab) ? state.ActiveTab : 0];
    }

    public void ActivateNextTab()
    {
        // The current index comes from IndexOf, and the list helper picks the neighbouring index.
        if (_activeTab is null)
            return;
        SetActiveTab(_tabs[_tabs.GetNextIndex(_tabs.IndexOf(_activeTab))]);
    }

    public void ActivatePreviousTab()
    {
        if (_activeTab is null)
            return;
        SetActiveTab(_tabs[_tabs.GetPrevIndex(_tabs.IndexOf(_activeTab))]);
    }

    public static string CloseTabsLabel(TabCloseScope scope) => scope switch
    {
        TabCloseScope.Tab => UiText.CloseTab,
        TabCloseScope.Others => UiText.CloseOtherTabs,
        _ => UiText.CloseTabsToTheRight,
    };

    /// <summary>
    /// Only the single-tab entry shows an icon. The other scopes pass null, which
    /// AddCloseTabsEntries replaces with Icons.None.
    /// </summary>
    public static string? CloseTabsIcon(TabCloseScope scope) => scope == TabCloseScope.Tab ? "Cross" : null;

    static readonly Group CloseTabsGroup = new("CloseTabs", 900);

    public void CloseTabs(TabCloseScope scope)
    {
        if (_activeTab is not null)
            CloseTabs(_activeTab, scope);
    }

    public void CloseTabs(Tab tab, TabCloseScope scope)
    {
        var toClose = TabsToClose(tab, scope);
        // Closing from right to left makes the history replay correctly. With tabs A, B, C and D,
        // closing the others of A records D at 3, C at 2 and B at 1, and ReopenLastTab then
        // restores B, C and D at those indices. Only the last close keeps its closing animation.
        for (var i = toClose.Count - 1; i >= 0; i--)
            CloseTab(toClose[i]);
    }

    List<Tab> TabsToClose(Tab tab, TabCloseScope scope)
    {
        // A tab that is not open yields an empty list, which also disables every close entry in
        // its context menu.
        var index = _tabs.IndexOf(tab);
        if (index < 0)
            return [];
        return scope switch
        {
            TabCloseScope.Tab => [tab],
            TabCloseScope.Others => _tabs.Where(x => x != tab).ToList(),
            _ => _tabs.Skip(index + 1).ToList(),
        };
    }

    void AddCloseTabsEntries(ContextMenuBuilder menu, Tab tab)
    {
        foreach (TabCloseScope scope in Enum.GetValues<TabCloseScope>())
        {
            var label = CloseTabsLabel(scope);
            var icon = Icons.GlyphFromName(CloseTabsIcon(scope)) ?? Icons.None;
            // An entry whose scope would close nothing is shown disabled rather than hidden, for
            // example Right on the last tab or Others when only one tab is open.
            if (TabsToClose(tab, scope).Count == 0)
                menu.AddDisabled(label, icon, UiText.NoTabsToClose, group: CloseTabsGroup);
            else
                menu.Add(label, icon, () => CloseTabs(tab, scope), group: CloseTabsGroup);
        }
    }

    void OpenTabContextMenu(Gui gui, Tab tabContent)
    {
        gui.OpenContextMenu(menu =>
        {
            // The link and the shared check are evaluated when the menu is built, from the panel's
            // live URI.
            var link = LiveUri(tabContent);
            var shared = PanelUri.IsShared(_projectScope.PluginScope.PanelRoutes, link);
            // Object detail panels add the object's own commands, but they get neither the
            // other-client entry nor the favorites entry.
            if (LivePanel(tabContent) is ObjectDetailPanel objectPanel)
                menu.ObjectCommands(CommandContext.Default, [objectPanel.ObjId]);
            menu.Add(UiText.DuplicateTab, Icons.OpenNew, () => DuplicateTab(tabContent), group: Group.LinkGroup);
            if (shared)
            {
                var webLink = WebLink.Full(_projectScope.AppScope.Directory.Server, _projectScope.ProjectId, link);
                menu.Add(UiText.CopyLink, Icons.Copy, () => webLink.CopyToClipboard(), group: Group.LinkGroup);
                if (LivePanel(tabContent) is not ObjectDetailPanel && _projectScope.AppScope.OtherClient is { } otherClient)
                    menu.Add(otherClient.OpenTitle, Icons.Open, () => otherClient.Open(webLink), group: Group.LinkGroup);
            }
            if (shared && LivePanel(tabContent) is not ObjectDetailPanel)
                menu.Add(UiText.AddToFavorites, Icons.Bookmark, () => Torridor.Ui.Host.ClientData.Run(UiText.AddToFavorites,
                    () => Favorites.Add(_projectScope, tabContent.Title, tabContent.Icon, link)), group: Group.LinkGroup);
            AddCloseTabsEntries(menu, tabContent);
        });
    }

    /// <summary>
    /// Tabs are activated or closed after the frame because Draw iterates _tabs with foreach, and
    /// changing a List during enumeration throws.
    /// </summary>
    void SetActiveTabAfterFrame(Tab tab)
        => _projectScope.ManagedGui.RunAfterFrame(() => SetActiveTab(tab));

    void CloseTabAfterFrame(Tab tab)
        => _projectScope.ManagedGui.RunAfterFrame(() => CloseTab(tab));

    void CloseTab(Tab tabContent)
    {
        var tabIdx = _tabs.IndexOf(tabContent);
        // The live URI is stored before removal, so reopening restores what the tab last displayed
        // and not the URI it was opened with.
        tabContent.Uri = LiveUri(tabContent);

        _closedTabs.Add(new ClosedTabInfo { ClosedTab = tabContent, Idx = tabIdx });
        // The closing animation keeps only the title and the old index. A new close replaces any
        // animation still running.
        _closingTabAnimationInfo = new ClosingTabInfo { Idx = tabIdx, T = -1, Title = tabContent.Title };

        _tabs.Remove(tabContent);
        // Unlike DetachTab, closing prefers the left neighbour, then the tab that slid into the
        // old index.
        if (tabContent == _activeTab)
        {
            if (_tabs.ContainsIndex(tabIdx - 1))
                SetActiveTab(_tabs[tabIdx - 1]);
            else if (_tabs.ContainsIndex(tabIdx))
                SetActiveTab(_tabs[tabIdx]);
            else
                SetActiveTab(null);
        }

        StateChanged = true;
    }

    public void AdoptClosedTabs(TabPanel other)
    {
        // The other panel's closed tabs are appended after this panel's, so ReopenLastTab restores
        // them first.
        _closedTabs.AddRange(other._closedTabs);
        other._closedTabs.Clear();
    }

    public void ReopenLastTab()
    {
        if (_closedTabs.Count == 0)
            return;
        var closed = _closedTabs.Last();
        _closedTabs.RemoveAt(_closedTabs.LastIndex());
        // OpenTab clamps the saved index, so a tab closed at index 4 reopens at the end when fewer
        // tabs remain.
        OpenTab(closed.ClosedTab, closed.Idx);
        SetActiveTab(closed.ClosedTab);
    }

    /// <summary>
    /// Inserts without activating, marks the tab for the open animation and cancels any closing
    /// animation in progress.
    /// </summary>
    void OpenTab(Tab tabContent, int? insertIndex = null)
    {
        // Math.Min keeps stale indices from closed-tab history or navigation inside the list.
        if (insertIndex is { } index)
            _tabs.Insert(Math.Min(index, _tabs.Count), tabContent);
        else
            _tabs.Add(tabContent);
        newlyOpenTab = tabContent;
        ResetTabAnimation();
        StateChanged = true;
    }

    /// <summary>
    /// Set by SetActiveTab and consumed by the next first-pass KeepActiveTabInView.
    /// </summary>
    bool _scrollActiveTabIntoView;

    static DropZone? DropZoneAt(PgRect contentRect, Vector2 position)
    {
        if (!contentRect.Contains(position))
            return null;
        // Each distance to an edge is divided by a quarter of the rect's size along that axis. In
        // a 400 by 200 rect, a point 50 from the left and 100 from the top gives left 0.5, right
        // 3.5, top 2 and bottom 2, so the zone is Left. Ties resolve in the order Left, Right,
        // Top, Bottom.
        var horizontalTriggerSize = contentRect.Width * 0.25f;
        var verticalTriggerSize = contentRect.Height * 0.25f;
        var left = (position.X - contentRect.Left) / horizontalTriggerSize;
        var right = (contentRect.Right - position.X) / horizontalTriggerSize;
        var top = (position.Y - contentRect.Top) / verticalTriggerSize;
        var bottom = (contentRect.Bottom - position.Y) / verticalTriggerSize;
        var min = Math.Min(Math.Min(left, right), Math.Min(top, bottom));
        if (min >= 1)
            return DropZone.Center;
        if (min == left)
            return DropZone.Left;
        if (min == right)
            return DropZone.Right;
        return min == top ? DropZone.Top : DropZone.Bottom;
    }

    static PgRect DropZoneHighlightRect(PgRect contentRect, DropZone dropZone)
    {
        // An edge zone highlights the half of the content on that side, and Center keeps the whole
        // rect.
        var result = contentRect;
        switch (dropZone)
        {
            case DropZone.Top: result.Height /= 2; break;
            case DropZone.Left: result.Width /= 2; break;
            case DropZone.Right: result.Left += contentRect.Width / 2; break;
            case DropZone.Bottom: result.Top += contentRect.Height / 2; break;
        }
        return result;
    }

    public DrawResult Draw(Gui gui, int headerScopeId, TabDrag? drag, bool focused)
    {
        using var traceEvent = Systrace.BeginEvent("Draw");
        var result = new DrawResult();

        // `dragging` is this panel's own tab being dragged; `attached` means that tab is still
        // over this bar. `incoming` is a tab from another panel hovering this bar.
        var dragging = drag?.OriginPanel == this ? drag.Tab : null;
        var attached = dragging is not null && drag!.AttachedPanel == this;
        var incoming = drag is not null && drag.OriginPanel != this && drag.AttachedPanel == this ? drag : null;
        // While a tab is dragged in this bar, and shortly after, tabs ease into their slots.
        if (dragging is not null || incoming is not null)
            _reorderingUntil = gui.Time.Elapsed + 0.5f;

        // Drop zones cover the content below the tab bar row.
        var contentRect = gui.CurrentNode.Rect;
        // TabBarRowRect here still holds last frame's value. Max keeps the drop zones from
        // starting above the content.
        var belowTabBar = Math.Max(TabBarRowRect.Bottom, contentRect.Top);
        var contentRectBelowTabBar = new PgRect(new Vector2(contentRect.X, belowTabBar), new Vector2(contentRect.Width, contentRect.Bottom - belowTabBar));

        // A panel's only tab can't be dropped beside itself.
        if (drag is not null && (drag.OriginPanel != this || _tabs.Count != 1)
            && DropZoneAt(contentRectBelowTabBar, gui.Input.MousePosition) is { } dropZone)
        {
            // The drag object carries the hovered panel and zone out of Draw for whoever finishes
            // the drag.
            drag.DropPanel = this;
            drag.DropZone = dropZone;
            if (dropZone != _hoveredDropZone)
            {
                _hoveredDropZone = dropZone;
                _dropZoneScale = 0.5f;
            }
            gui.Ease(ref _dropZoneScale, 1, 20);

            var highlight = DropZoneHighlightRect(contentRectBelowTabBar, dropZone).Expand(-TabGap);
            using var stateScope = gui.EnterStateScope();
            // The highlight sits just below menus so that it covers the panel content.
            var zIndex = ZIndexes.Menu - 1;
            gui.SetZIndex(ref zIndex);
            
            gui.DrawSdRect(PgRect.FromCenterPoint(highlight.Center, highlight.Size * _dropZoneScale), TabRadius)
                .SolidColor(Colors.SelectionStrong.WithAlpha(0.2f));
        }
        else
            _hoveredDropZone = null;
                
        using var tabPanelNode = gui.Node(Size.Expand()).Name("tab-panel").Enter();
        // Kept to limit how far left the active header may extend when it joins the body island.
        var previousLayoutRect = gui.CurrentNode.Rect;
        PgRect activeTabRect = default;

        float tabBarRight = 0;
        PgRect controlsRect = default;
        {
            using (gui.EnterDataScope(headerScopeId))
            using (var tabBarScope = gui.Node().Name("tab-bar").Width(Size.Expand()).FlowDir(Axis.Row).PaddingLeft(TabRadius * 2).Gap(0).Enter())
            {
                TabBarRowRect = gui.CurrentNode.Rect;

                gui.SetZIndex(ref ZIndexes.TabBar);
                // The underflow node takes the free width. The inner container fits the tabs up to
                // that width and scrolls horizontally when they overflow, leaving the plus button
                // right after the tabs.
                var tabUnderflowNode = gui.Node().Width(Size.Expand()).FlowX();
                var tabsAdditionalContainer = tabUnderflowNode.AppendNode(Size.Fit, Size.Fit).MaxWidth(Size.Expand()).FlowX();
                using (var tabScrollView = gui.EnterScrollView(tabsAdditionalContainer, new ScrollViewArgs {HorizontalBarVisibility = ScrollBarVisibility.OnScroll}))
                {
                    var tabRects = gui.Storage.Scratch.PushArray<PgRect>(_tabs.Count);
                    PgRect draggedSlot = default;
                    PgRect liftedRect = default;
                    PgRect previewRect = default;
                    _headerCenters.Clear();
                    var index = 0;
                    foreach (var tabContent in _tabs)
                    {
                        // The incoming preview is placed in the flow before the tab at its insert
                        // index.
                        if (incoming is not null && index == incoming.InsertIndex)
                            DrawPreviewHeader(gui, incoming, out liftedRect, out previewRect);

                        // Keying the data scope by the tab keeps per-tab stored state, such as the
                        // open-animation progress, attached to the tab across reorders.
                        using var _ = gui.EnterDataScope(tabContent.GetHashCode());

                        // The closing animation occupies its old index, so the neighbouring tabs
                        // collapse into the gap smoothly.
                        if (index == _closingTabAnimationInfo.Idx)
                            DrawClosingTabAnim(gui);

                        if (tabContent == dragging && !attached)
                        {
                            // Leaves a hole while the tab is held by another tab bar.
                            index++;
                            continue;
                        }

                        var openAnimation = tabContent == newlyOpenTab;
                        if (openAnimation)
                            newlyOpenTab = null;

                        // The dragged header is placed at the cursor minus the grab offset, so the
                        // point under the cursor stays fixed.
                        var draggedX = tabContent == dragging ? gui.Input.MousePosition.X - drag!.GrabOffset.X : (float?)null;
                        tabRects[index++] = DrawTabHeader(gui, tabContent, tabContent == _activeTab, draggedX, out var activate, out var close, out var lifted, out var startDrag, openAnimation, gui.CurrentNode.ComputeInnerRect(), ref activeTabRect);
                        if (tabContent == dragging)
                            draggedSlot = lifted;
                        if (drag is null && startDrag.HasValue)
                        {
                            result.DragTab = tabContent;
                            result.DragGrabOffset = startDrag.Value;
                        }
                        // Adding the scroll position converts header centers to content
                        // coordinates for InsertIndexAt.
                        _headerCenters.Add(tabRects[index - 1].Center.X + tabScrollView.ScrollView.CurrentScrollPosition.X);
                        if (activate && tabContent != _activeTab)
                            SetActiveTabAfterFrame(tabContent);
                        if (close)
                            CloseTabAfterFrame(tabContent);
                    }

                    // An insert index at or past the end puts the preview after all tabs.
                    if (incoming is not null && incoming.InsertIndex >= _tabs.Count)
                        DrawPreviewHeader(gui, incoming, out liftedRect, out previewRect);

                    KeepActiveTabInView(gui, tabScrollView.ScrollView, activeTabRect, _tabs.Count > 0 ? tabRects[0] : default, drag);

                    activeTabRect = activeTabRect.AddPosition(tabScrollView.ScrollView.CurrentScrollPosition);

                    // When the closed tab was the last one, its index no longer exists, so the
                    // animation is drawn after the tabs.
                    if (_closingTabAnimationInfo.Idx != -1 && !_tabs.ContainsIndex(_closingTabAnimationInfo.Idx))
                        DrawClosingTabAnim(gui);

                    if (attached)
                    {
                        var draggedIndex = _tabs.IndexOf(dragging!);
                        // The dragged tab's lifted slot and the header rects decide whether it
                        // swaps places with a neighbour in _tabs.
                        DragReorder.TrySwap(_tabs, draggedIndex, draggedSlot, tabRects.AsSpan(), out _);
                    }

                    if (incoming is not null)
                    {
                        // Moves the insert index past a neighbour whose center the preview crosses.
                        var insertIndex = Math.Min(incoming.InsertIndex, _tabs.Count);
                        // liftedRect here is the preview's slot in the flow, and previewRect is
                        // where it floats under the cursor. If the slot center is 200, the preview
                        // center 230 and the preview's right edge 280, a next-tab center of 270 is
                        // passed and the index moves right by one.
                        if (previewRect.Center.X > liftedRect.Center.X)
                        {
                            if (insertIndex < _tabs.Count && previewRect.Right > tabRects[insertIndex].Center.X)
                                insertIndex++;
                        }
                        else if (insertIndex > 0 && previewRect.Left < tabRects[insertIndex - 1].Center.X)
                            insertIndex--;
                        incoming.InsertIndex = insertIndex;
                    }
                }
                // Read after the scroll view closes, so it is the visible right edge of the tabs
                // and is used to clip the active header.
                tabBarRight = tabsAdditionalContainer.Rect.Right;

                // Plus button after the tabs, split buttons at the end of the row.
                using (tabUnderflowNode.Enter()) 
                    DrawPlus(gui);
                using (gui.Node().PaddingRight(TabRadius).ContentAlignX(1).ContentAlignY(0.5f).Gap(2).FlowX().Height(Size.Expand()).Enter())
                {
                    // The controls' area, enlarged, limits how far right the active header may
                    // join the body island.
                    controlsRect = gui.CurrentNode.Rect.Expand(0, 100, 100, 0);
                    if (gui.IconButton(Icons.SplitVertically))
                        result.Split = Axis.Row;
                    if (gui.IconButton(Icons.SplitHorizontally))
                        result.Split = Axis.Column;
                }
            }

            // The active tab's body, joined with its header into one island.
            if (_activeTab is not null)
                using (gui.Node(Size.Expand()).Name("tab-body").Enter())
                {
                    var bodyRect = gui.CurrentNode.Rect;
                    var activeIslandShape = SdShape.RectangleRounded(bodyRect.Size, TabRadius).Move(bodyRect.Center);
                    using (gui.EnterStateScope())
                    {
                        gui.SetZIndex(ref ZIndexes.TabBarActiveBackground);
                        // The header joins the body only when the active tab's header is drawn in
                        // this bar and not held by another one.
                        if (_activeTab != dragging || attached)
                        {
                            // The header joins the body island, kept within the visible tab bar.
                            activeTabRect.Right = Math.Min(activeTabRect.Right, Math.Min(controlsRect.Left, tabBarRight));
                            // The active header is clipped horizontally to the visible tab area so
                            // that the rounded union does not reach under the buttons or past the
                            // left padding.
                            activeTabRect.Left = Math.Max(activeTabRect.Left, previousLayoutRect.Left + TabRadius * 2);
                            var headerIsland = SdShape.RectangleRounded(activeTabRect.Size, TabRadius, TabRadius, 0, 0).Move(activeTabRect.Center);
                            activeIslandShape = activeIslandShape.SmoothUnion(headerIsland, TabRadius);
                        }
                        gui.DrawUiIsland(activeIslandShape);
                    }

                    using (gui.EnterStateScope())
                    {
                        gui.SetClipShape(gui.CurrentNode.Rect.Center, SdShape.RectangleRounded(gui.CurrentNode.Rect.Size, TabRadius));
                        // Without a Panels collection a loading placeholder shows. When Get
                        // returns null for the active tab's id and URI, a could-not-open
                        // placeholder shows the URI.
                        gui.SetZIndex(ref ZIndexes.TabContent);

                        // Only the active tab's panel draws.
                        if (_projectScope.Panels is not { } panels)
                            PanelHost.DrawPlaceholder(gui, UiText.LoadingDots);
                        else if (panels.Get(_activeTab.Id, _activeTab.Uri) is { } panel)
                            PanelHost.Draw(gui, panel, focused, true, _activeTab.Id.GetHashCode());
                        else
                            PanelHost.DrawPlaceholder(gui, UiText.TabCouldNotBeOpened, _activeTab.Uri);
                    }
                }
        }

        return result;
    }

    /// Scrolls the active tab's header into view after switching tabs, when the
    /// tab bar's width changes, or when the active tab moves.
    void KeepActiveTabInView(Gui gui, ScrollView scrollView, PgRect activeTabRect, PgRect firstTabRect, TabDrag? drag)
    {
        // Restricted to the first layout pass, so the stored width and position update once per
        // frame.
        if (!gui.State.IsFirstPassThisFrame())
            return;
        if (_activeTab is null || drag?.AttachedPanel == this) // don't scroll tabs when this is the drag target panel
            return;

        // _lastTabBarWidth starts at -1, so the first frame always counts as a width change and
        // scrolls.
        var tabBarWidth = scrollView.ContainerNode.Rect.Width;
        var tabBarWidthChanged = tabBarWidth != _lastTabBarWidth;
        // The layout places the tabs scrolled, so the active tab's place in the bar is measured
        // from the first tab, which a scroll moves as much (but for rounding).
        var activeTabPlace = activeTabRect.AddPosition(-firstTabRect.Position);
        // Moves of half a pixel or less are ignored, which absorbs the rounding difference between
        // the active and first tabs during scrolling.
        var activeTabMoved = Vector2.Distance(activeTabPlace.Position, _lastActiveTabRect.Position) > 0.5f
            || activeTabPlace.Size != _lastActiveTabRect.Size;
        if (_scrollActiveTabIntoView || tabBarWidthChanged || activeTabMoved)
            scrollView.ScrollLeastAmountToMakeRectVisible(activeTabRect, 20, 20);
        // The request flag is cleared even when no scroll was needed.
        _scrollActiveTabIntoView = false;
        _lastTabBarWidth = tabBarWidth;
        _lastActiveTabRect = activeTabPlace;
    }

    public static void DrawFloatingTabBackground(Gui gui)
        => gui.DrawUiIsland(SdShape.RectangleRounded(gui.CurrentNode.Rect.Size, TabRadius)
            .Move(gui.CurrentNode.Rect.Center));

    float _lastTabBarWidth = -1;
    PgRect _lastActiveTabRect;

    // A tab hovered in from another panel, floating in this tab bar's flow
    // like any other tab.
    void DrawPreviewHeader(Gui gui, TabDrag drag, out PgRect slot, out PgRect rect)
    {
        // The preview is never active, so the active rect written by DrawTabHeader is discarded.
        PgRect activeTabRect = default;
        using (gui.EnterDataScope(drag.Tab.GetHashCode()))
            slot = DrawTabHeader(gui, drag.Tab, false, gui.Input.MousePosition.X - drag.GrabOffset.X, out _, out _, out rect, out _, false, gui.CurrentNode.ComputeInnerRect(), ref activeTabRect, true);
    }

    public static void DrawTabLabel(Gui gui, Tab tab, IPanel? livePanel, bool activeTab)
    {
        // Prefers the live panel's own icon drawing and falls back to the captured glyph. An empty
        // title shows the URI instead.
        gui.SetTextColor(activeTab ? Colors.Text : Colors.TextSecondary);
        if (livePanel is not null)
            livePanel.DrawIcon(gui, 18);
        else
            gui.DrawGlyphIcon(tab.Icon, 18);
        using var _ = gui.Node().MaxWidth(120).Enter();
        gui.SetWordWrap(WordWrap.BreakWithHyphens);
        gui.SetLineTruncation(new LineTruncation(1, LineTruncationMode.Trailing));
        gui.DrawText(tab.Title.Length > 0 ? tab.Title : tab.Uri);
    }

    /// <summary>
    /// Returns the header's slot in the flow. liftedRect is set only for a dragged header, and
    /// activeTabRect is written only when the header is active.
    /// </summary>
    PgRect DrawTabHeader(Gui gui, Tab tabContent, bool activeTab, float? draggedX, out bool activate, out bool shouldClose, out PgRect liftedRect, out Vector2? dragGrabOffset, bool startOpenAnimation, PgRect tabBarRect, ref PgRect activeTabRect, bool floating = false)
    {
        activate = false;
        shouldClose = false;
        liftedRect = default;
        dragGrabOffset = null;

        // Stored progress defaults to 1, meaning settled. A start request writes -1, the first
        // frame clamps it to 0, and later frames advance it toward 1, which widens the header from
        // zero to its fitting width.
        var settledOpenAnimationT = 1f;
        ref var openAnimationT = ref gui.Storage.GetFloat(ref settledOpenAnimationT);
        if (startOpenAnimation)
            openAnimationT = -1;
        if (openAnimationT < 0)
            openAnimationT = 0;
        else if (openAnimationT < 1)
            gui.Progress(ref openAnimationT, 1, 0.1f);
        
        // The open animation lerps the tab's width from zero to its content width.
        var openAnimatedTabContent = gui.Node()
            .Name("tab")
            .Height(30)
            .PaddingLeft(8)
            .PaddingRight(6)
            .ContentAlignY(0.5f)
            .FlowDir(Axis.Row)
            .Gap(TabGap)
            .Width(0)
            .LerpWidth(Size.Fit, openAnimationT);

        PgRect unlifted;
        Vector2 itemOffset;
        using (openAnimatedTabContent.Enter())
        {
            if (floating)
            {
                // The preview floats above the active tab.
                var floatZ = ZIndexes.TabBarActive + 1;
                gui.SetZIndex(ref floatZ);
            }
            else if (activeTab)
                gui.SetZIndex(ref ZIndexes.TabBarActive);

            // While tabs are being reordered, a settled tab that isn't dragged
            // eases into its new slot instead of jumping.
            itemOffset = gui.AnimateNode(gui.CurrentNode,
                gui.Time.Elapsed < _reorderingUntil && draggedX is null && openAnimationT >= 1);

            var interactable = gui.CurrentNode.GetInteractable();
            var tabDrag = default(DragArgs);
            // Only headers that are not already dragged can start a drag. The offset is the press
            // point relative to the header's position.
            if (draggedX is null)
                if (interactable.OnDrag(ref tabDrag, MouseButtons.Left))
                    dragGrabOffset = tabDrag.DragStartPosition - openAnimatedTabContent.Rect.Position;
            // A middle click closes the tab, and a right or context click opens the tab's menu.
            if (interactable.OnClick(MouseButtons.Middle))
                shouldClose = true;
            if (interactable.OnContextClick())
                OpenTabContextMenu(gui, tabContent);
            if (floating)
                DrawFloatingTabBackground(gui);
            else if (interactable.OnHover() && !activeTab)
                gui.DrawSdRect(gui.CurrentNode.Rect.Expand(-4), 6).SolidColor(Colors.SurfaceHover);

            gui.SetClipRect(gui.CurrentNode.ComputeInnerRect());
            
            var livePanel = LivePanel(tabContent);
            if (livePanel is not null)
            {
                // Title and icon are re-read from the live panel on every draw, so CaptureState
                // and the closing animation see current values.
                tabContent.Title = livePanel.GetTitle();
                tabContent.Icon = livePanel.GetIcon();
            }

            DrawTabLabel(gui, tabContent, livePanel, activeTab || floating);

            var closeFocused = false;
            using (var closeCircle = gui.Node(16, 16).Name("tab-close").Enter())
            {
                var close = gui.CurrentNode.GetInteractable().PassThroughPropagation();
                if (close.OnClick(MouseButtons.Left))
                    shouldClose = true;
                if (close.OnHover())
                {
                    // Hovering the close button suppresses activation below, so a press on the
                    // cross does not also switch tabs.
                    closeFocused = true;
                    gui.DrawSdCircle(gui.CurrentNode.Rect.Center, 8).SolidColor(activeTab ? Colors.SurfaceHover : Colors.SurfacePressed);
                }

                Icons.DrawCross(gui, gui.CurrentNode.Rect.Center, 8, 0.5f, gui.State.TextColor);
            }
            
            if (interactable.OnPointerDown(MouseButtons.Left) && !closeFocused)
                activate = true;

            unlifted = gui.CurrentNode.Rect;
        }

        // A dragged tab leaves its slot and follows the cursor.
        if (draggedX.HasValue)
        {
            // An empty node of the same size keeps the slot in the flow while the header moves to
            // the cursor. With a bar from 0 to 500 and a width of 120, x = 450 clamps to 380 and x
            // = -30 clamps to 0.
            using var lifted = gui.Node(unlifted.Width, unlifted.Height).Enter();
            unlifted = gui.CurrentNode.Rect;
            var target = System.Math.Clamp(draggedX.Value, tabBarRect.Left, MathF.Max(tabBarRect.Left, tabBarRect.Right - unlifted.Width));
            openAnimatedTabContent.PositionRelativeToRoot().SelfOffset(target, unlifted.Y);
            liftedRect = new PgRect(new Vector2(target, unlifted.Y), unlifted.Size);
        }

        if (activeTab)
            activeTabRect = draggedX.HasValue ? liftedRect : unlifted.AddPosition(itemOffset);

        return unlifted;
    }
    
    void DrawClosingTabAnimation(Gui gui, string title, float t)
    {
        // The closing placeholder draws only the title, clipped, while its width shrinks toward
        // zero as t approaches 1.
        using var newTabRow = gui.Node()
            .Height(30)
            .PaddingLeft(8)
            .PaddingRight(6)
            .ContentAlignY(0.5f)
            .FlowDir(Axis.Row)
            .Gap(TabGap)
            .LerpWidth(0, t)
            .Enter();
        gui.SetClipRect(gui.CurrentNode.ComputeInnerRect());
        gui.DrawText(title);
    }

    void DrawClosingTabAnim(Gui gui)
    {
        ref var t = ref _closingTabAnimationInfo.T;
        // The first draw after a close turns T from -1 to 0. When T reaches 1, the animation is
        // cleared and nothing more is drawn.
        if (t < 0)
            t = 0;
        else
            gui.Progress(ref t, 1, 0.1f);

        if (t >= 1)
        {
            _closingTabAnimationInfo.Idx = -1;
            _closingTabAnimationInfo.T = 0;
            return;
        }

        var title = _closingTabAnimationInfo.Title;
        DrawClosingTabAnimation(gui, title, t);
    }

    /// Replaces the active tab's panel with a new one.
    public void OpenPanelInCurrentTabAndSwitch(IPanel panel)
    {
        if (_activeTab is null)
            return;
        // The tab keeps its id and place in the bar; only the panel instance and stored URI are
        // replaced.
        _activeTab.Uri = panel.GetUri();
        _projectScope.Panels?.Set(_activeTab.Id, panel);
        StateChanged = true;
    }

    public void DuplicateTab()
    {
        if (_activeTab is not null)
            DuplicateTab(_activeTab);
    }

    /// Opens a copy of the given tab's uri next to it.
    public void DuplicateTab(Tab tab)
    {
        var index = _tabs.IndexOf(tab);
        // The copy is built from the live URI, so it carries the URI's state and not the original
        // panel object. A tab that is not open, or a URI that yields no panel, does nothing.
        if (index < 0 || PanelUri.PanelFromUri(LiveUri(tab), _projectScope) is not { } panel)
            return;
        var duplicate = TabFor(panel);
        OpenTab(duplicate, index + 1);
        SetActiveTab(duplicate);
    }

    /// A panel wrapped in a tab, its panel instance seeded under a fresh id.
    Tab TabFor(IPanel panel)
    {
        // Title and icon are copied immediately so the header has a label before its first draw
        // refreshes them.
        var tab = new Tab {Uri = panel.GetUri(), Title = panel.GetTitle(), Icon = panel.GetIcon()};
        _projectScope.Panels?.Set(tab.Id, panel);
        return tab;
    }

    /// Adds the panel as a new tab beside the active one.
    /// Consecutive background tabs stack in the order opened.
    public void OpenPanelInNewTab(IPanel panel, bool switchToTab = true)
    {
        var tab = TabFor(panel);

        // With the active tab at index 2, a first background tab goes to index 3 and a second to
        // index 4. Switching to a tab resets the count through SetActiveTab.
        var insertIndex = _activeTab is null ? (int?)null : _tabs.IndexOf(_activeTab) + 1 + _openedBesideActive;

        OpenTab(tab, insertIndex);

        if (switchToTab)
            SetActiveTab(tab);
        else
            _openedBesideActive++;
    }

    public void OpenNewTab()
    {
        // The new-tab page is appended at the end of the bar, not beside the active tab. The `!`
        // assumes its URI always yields a panel.
        var tab = TabFor(PanelUri.PanelFromUri(NewTabPanel.Uri, _projectScope)!);
        OpenTab(tab);
        SetActiveTab(tab);
    }

    void ResetTabAnimation()
    {
        // Idx -1 is the marker Draw and DrawClosingTabAnim use for "no closing animation".
        _closingTabAnimationInfo = new ClosingTabInfo { Idx = -1 };
    }

    /// Opens a URI from UI code: in place when the current panel allows it,
    /// otherwise in a new tab, which stays in the background for OpenMode.New.
    public void OpenUri(string uri, Torridor.Ui.Host.OpenMode mode) => _projectScope.ManagedGui.RunAfterFrame(() =>
    {
        // The whole body runs after the frame. An unknown URI shows a warning and opens nothing.
        if (PanelUri.PanelFromUri(uri, _projectScope) is not { } panel)
        {
            _projectScope.Notifications.Show(MessageSeverity.Warning, UiText.InvalidUri, uri);
            return;
        }
        if (mode == Torridor.Ui.Host.OpenMode.InPlace && _activeTab is not null)
        {
            // In-place opening happens only when the current live panel accepts the new panel's
            // URI. Otherwise it falls through to a new tab, which InPlace mode still switches to.
            if (LivePanel(_activeTab) is { } currentPanel && currentPanel.ShowInPlace(panel.GetUri()))
            {
                OpenPanelInCurrentTabAndSwitch(panel);
                return;
            }
        }
        OpenPanelInNewTab(panel, switchToTab: mode != Torridor.Ui.Host.OpenMode.New);
    });

    /// Routes a URI push into an open panel instead of opening it again: switches
    /// to a tab that shows the same panel target and applies the uri's
    /// parameters. Returns false when no open tab shows that target.
    public bool TryShowUri(string uri)
    {
        var routes = _projectScope.PluginScope.PanelRoutes;
        var target = PanelUri.Target(routes, uri);
        // The active tab is preferred when it already shows the target; otherwise the first
        // matching tab in display order is used.
        var tab = _activeTab is not null && Matches(_activeTab) ? _activeTab : _tabs.FirstOrDefault(Matches);
        if (tab is null)
            return false;
        // The switch and the parameter update are deferred, so true only means a matching tab was
        // found.
        _projectScope.ManagedGui.RunAfterFrame(() =>
        {
            SetActiveTab(tab);
            LivePanel(tab)?.ApplyParameters(UriParameters.Of(uri));
        });
        return true;

        // Matching uses each tab's live URI, so tabs that navigated in place are recognised by
        // what they show now.
        bool Matches(Tab candidate) => PanelUri.Shows(routes, target, LiveUri(candidate));
    }
}
