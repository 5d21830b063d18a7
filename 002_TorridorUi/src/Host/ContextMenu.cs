using Torridor.Ui.Controls;
using Torridor.Diagnostics;
using Torridor.Data.PluginInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoNia;
namespace Torridor.Ui.Host;
/// <summary>
/// Keeps at most one menu at a time: opening replaces the entries and placement and clears any open
/// submenu path.
/// </summary>
internal sealed class ContextMenu(ManagedGui managedGui)
{
    private ManagedGui sc = managedGui;
    private readonly List<OpenSubmenu> _openPath = new();
    private PopupPlacement _placement;
    private bool _shouldOpen;
    // Present when the menu is (or may become) backed by server answers. Answers start empty and
    // fill in later, so those menus are re-gathered the moment an answer reply lands (_answersVersion).
    private Action<ContextMenuBuilder>? _build;
    private int _answersVersion;

    /// <summary>
    /// A fixed entry array is never rebuilt, since _build is reset here; the builder overload sets
    /// it again afterwards when the menu asks the server.
    /// </summary>
    public void Open(ContextMenuEntry[] entries, PopupPlacement placement)
    {
        _shouldOpen = true;
        _entries = entries;
        _placement = placement;
        _build = null;
        _openPath.Clear();
    }

    public void Open(Action<ContextMenuBuilder> build, PopupPlacement placement)
    {
        var builder = new ContextMenuBuilder();
        build(builder);
        Open(builder.Build(), placement);
        // Only menus that ask the server remember their builder and the answers version they were
        // built against, so static menus are never re-evaluated.
        if (builder.AsksServer)
        {
            _build = build;
            _answersVersion = ClientData.Host.CommandAnswersVersion;
        }
    }

    /// <summary>
    /// Regathers the current entries from a fresh evaluation of the builder. The open submenu path
    /// is matched by title at every depth, so when the refreshed data is unchanged the menu stays
    /// exactly where it is.
    /// </summary>
    private void Rebuild()
    {
        var builder = new ContextMenuBuilder();
        var build = _build!;
        build(builder);
        var entries = builder.Build();

        // Walks the old and new trees side by side, remapping each open index to the rebuilt entry
        // with the same title that still has children. The first level with no match truncates the
        // path there, closing that submenu and everything below it.
        ContextMenuEntry[] children = _entries;
        ContextMenuEntry[] rebuiltChildren = entries;
        for (var depth = 0; depth < _openPath.Count; depth++)
        {
            var open = children[_openPath[depth].Entry];
            var rebuiltIndex = Array.FindIndex(
                rebuiltChildren,
                x => x.Title == open.Title && x.Children is not null
            );
            if (rebuiltIndex < 0)
            {
                _openPath.RemoveRange(depth, _openPath.Count - depth);
                break;
            }
            _openPath[depth] = _openPath[depth] with { Entry = rebuiltIndex };
            children = open.Children!;
            rebuiltChildren = rebuiltChildren[rebuiltIndex].Children!;
        }

        // Assigned only after the walk, because the loop reads the open path's indices against the
        // old entries.
        _entries = entries;
    }

    private ContextMenuEntry[] _entries = [];

    /// <summary>
    /// A submenu panel that is (or was last frame) open: <see cref="Entry"/> is the index, within
    /// the entries of the level that contains it, of the entry that opened it. <see cref="Aim"/> is
    /// the most recent pointer position observed while hovering it or one of its ancestors, and
    /// <see cref="Rect"/> is its last frame's rectangle — together they let the menu keep it open
    /// while the pointer travels diagonally across the gap towards it.
    /// </summary>
    private record struct OpenSubmenu(
        int Entry,
        System.Numerics.Vector2 Aim,
        PgRect Rect
    );

    /// <summary>
    /// Whether <paramref name="pointer"/> is heading into the open submenu of the level at
    /// <paramref name="depth"/>: travelling from the aim point towards one of the free edges of the
    /// submenu's rectangle — the one facing the pointer, since submenus open to either side.
    /// </summary>
    private bool AimsAtSubmenu(int depth, System.Numerics.Vector2 pointer)
    {
        // Twice the signed area of triangle g-h-p: positive on one side of the line g→h, negative
        // on the other, zero on it.
        float Side(System.Numerics.Vector2 g, System.Numerics.Vector2 h, System.Numerics.Vector2 p) =>
            (h.X - g.X) * (p.Y - g.Y) - (h.Y - g.Y) * (p.X - g.X);

        // A rectangle of width zero means the submenu has not been laid out yet (it is recorded
        // with default on opening), so nothing is aimed at until the next frame.
        if (_openPath.Count <= depth || _openPath[depth] is not { Rect.Width: > 0 } submenu)
            return false;
        // A submenu whose left edge lies at or beyond the aim point opened to the right, so its
        // near edge is the left one; otherwise it is the right one.
        var opensRight = submenu.Rect.X >= submenu.Aim.X;
        var edgeTop = opensRight ? submenu.Rect.TopLeft : submenu.Rect.TopRight;
        var edgeBottom = opensRight ? submenu.Rect.BottomLeft : submenu.Rect.BottomRight;
        // The pointer is inside the triangle formed by the aim point and the near edge's two
        // corners only if it lies on the same side of all three sides as the opposite vertex. A
        // product of zero, meaning the pointer is on an edge, counts as outside.
        return Side(submenu.Aim, edgeTop, pointer) * Side(submenu.Aim, edgeTop, edgeBottom) > 0
            && Side(edgeTop, edgeBottom, pointer) * Side(edgeTop, edgeBottom, submenu.Aim) > 0
            && Side(edgeBottom, submenu.Aim, pointer) * Side(edgeBottom, submenu.Aim, edgeTop)
                > 0;
    }

    public void Draw(Gui gui)
    {
        using var _ = Systrace.BeginEvent("DrawContextMenu");
        using var __ = gui.EnterDataScope("contextMenu");
        // Rebuilds at most once per change of the answers version, and only while the menu is
        // showing.
        if (_build is not null && _entries.Length > 0 && _answersVersion != ClientData.Host.CommandAnswersVersion)
        {
            _answersVersion = ClientData.Host.CommandAnswersVersion;
            Rebuild();
        }
        if (_entries.Length == 0)
            return;
        // A new right-click dismisses this menu. The caller may open a fresh one in the same
        // frame.
        if (gui.Input.OnMouseDown(MouseButtons.Right))
        {
            _entries = [];
            return;
        }

        var popup = gui.GetPopup();
        if (_shouldOpen)
        {
            popup.Open();
            _shouldOpen = false;
        }
        bool clicked;
        {
            using var popupScope = popup.Enter(_placement, Size.Fit, Size.Fit, PopupBehavior.CloseOnClickOutside | PopupBehavior.CloseOnEscape);
            clicked = DrawLevel(gui, _entries, 0);
        }

        // Clearing the entries is what closes the menu: an empty array makes the next Draw return
        // early.
        if (clicked || !popup.IsOpen())
            _entries = [];
    }

    /// <summary>
    /// Draws one level of the menu: a panel of entries, plus — when one is open at this
    /// level — the submenu panel anchored to it, recursively. Returns true if an entry in this
    /// subtree was clicked, so the whole menu closes.
    /// </summary>
    private bool DrawLevel(Gui gui, ContextMenuEntry[] entries, int depth)
    {
        gui.CurrentNode.Name(depth == 0 ? "context-menu" : "context-submenu")
            .MinWidth(200);
        gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode);
        Popup submenu;
        {
            using var _ = gui.EnterDataScope("submenu");
            submenu = gui.GetPopup();
        }
        // Reconcile both ways: close the submenu when its entry path no longer reaches this depth,
        // and drop the path when a closed-by-dismiss submenu left it dangling.
        if (_openPath.Count <= depth && submenu.IsOpen())
            submenu.Close(false);
        if (_openPath.Count > depth && !submenu.IsOpen())
            CloseSubmenu(gui, submenu, depth);

        // The pointer's position this frame.
        var pointer = gui.Input.MousePosition;
        var activated = false;
        var openedNode = default(LayoutNode);
        var openedHovered = false;
        ContextMenuEntry[]? openedChildren = null;
        using (gui.Node().Width(Size.Expand())
            .Padding(12, 12, 8, 8)
            .Enter())
        {
            for (var i = 0; i < entries.Length; i++)
            {
                var entry = entries[i];
                // Each entry gets its own data scope keyed by its index, so per-entry state stays
                // with the index when entries change.
                gui.SetDataScope((TagId)i);
                if (entry.IsSeparator)
                {
                    using var _ = gui.Node().Height(1).Width(Size.Expand()).Margin(0, 0, 4, 4).Enter();
                    gui.DrawBackgroundRect(in Colors.SurfaceActive);
                    continue;
                }

                using var ____ = gui.Node().Name("menu-item").Padding(8, 5).Width(Size.Expand()).Gap(10).ContentAlignY(0.5f).FlowX().Enter();
                var interactable = gui.CurrentNode.GetInteractable();
                var hovered = interactable.OnHover() || interactable.OnChildAny(Interactions.IsHover);
                // A submenu entry opens on click; any entry the pointer enters closes the open
                // submenu of this level (opening its own, if it has one) — unless the pointer is
                // still heading for the open submenu across the gap.
                var hasChildren = entry.Children is not null && !entry.Disabled;
                var open = hasChildren && interactable.OnClick(MouseButtons.Left);
                // The IsOpen check stops the already-open entry from closing and reopening its own
                // submenu on every click or re-entry.
                if ((open || (interactable.OnPointerEnter() && !AimsAtSubmenu(depth, pointer))) && !IsOpen(depth, i))
                {
                    if (_openPath.Count > depth) CloseSubmenu(gui, submenu, depth);
                    if (hasChildren) // submenu-less entries never open anything
                    {
                        // The pointer is recorded as the first aim point. The rectangle stays
                        // default until the submenu is first drawn.
                        _openPath.Add(new OpenSubmenu(i, pointer, default));
                        submenu.Open();
                    }
                }
                var isOpen = IsOpen(depth, i);
                if (isOpen)
                {
                    openedNode = gui.CurrentNode;
                    openedChildren = entry.Children;
                    openedHovered = hovered;
                    // Hovering the entry that anchors the open submenu refreshes its aim point.
                    if (hovered) _openPath[depth] = _openPath[depth] with { Aim = pointer };
                }

                if (entry.Disabled)
                {
                    gui.SetTextColor(Colors.TextPlaceholder);
                    if (entry.DisabledReason != null)
                        gui.AddTooltip(gui.CurrentNode,
                            new Tooltip(entry.DisabledReason, default));
                }
                else
                {
                    if (entry.Color is { } color)
                        gui.SetTextColor(color);
                    if (hovered || isOpen)
                        gui.DrawSdBackgroundRect(4)
                            .SolidColor(Colors.Selection);
                    // Parent entries never execute. The action runs after the frame so it cannot
                    // change menu state during layout.
                    if (entry.Children is null && interactable.OnClick(MouseButtons.Left))
                    {
                        activated = true;
                        sc.RunAfterFrame(entry.Execute);
                    }
                }

                var iconNode = gui.Node().Width(16).ContentAlign(0.5f);
                gui.DrawText(entry.Title);
                gui.Node(Size.Expand(), Size.Fit);
                var rightNode = gui.Node().FlowX().Gap(10).ContentAlignY(0.5f);

                if (entry.Draw is { } custom)
                    custom(gui, iconNode, rightNode, hovered);
                else
                    DrawDefault(gui, in entry, iconNode, rightNode, hovered);
            }
        }

        // Both checks are needed: an entry may have set openedChildren, and a later entry in the
        // same loop may then have closed the path.
        if (openedChildren is not null && _openPath.Count > depth)
        {
            // A click on the entry that anchors the submenu is no click outside it.
            using var subScope = submenu.Enter(
                PopupPlacement.Anchored(openedNode, 1, 0, 0, 0).Offset(12, -9),
                Size.Fit,
                Size.Fit,
                (openedHovered ? PopupBehavior.None : PopupBehavior.CloseOnClickOutside) | PopupBehavior.CloseOnEscape);
            // Each frame stores the submenu's rectangle, and while the pointer is over the submenu
            // it also refreshes the aim point, both for AimsAtSubmenu next frame.
            var info = _openPath[depth];
            info = info with { Rect = subScope.Node.Rect };
            if (subScope.Interactable.OnHover() || subScope.Interactable.OnChildAny(Interactions.IsHover))
                info = info with { Aim = pointer };
            _openPath[depth] = info;
            // Clicks deeper in the tree propagate up so that Draw closes the whole menu.
            activated |= DrawLevel(gui, openedChildren, depth + 1);
        }

        return activated;
    }

    private bool IsOpen(int depth, int entryIndex) => _openPath.Count > depth && _openPath[depth].Entry == entryIndex;

    /// <summary>
    /// Truncates the open-submenu path at <paramref name="depth"/> and closes that level's popup,
    /// bringing focus back to the context menu's own focus scope so navigation keys keep routing
    /// the next frame.
    /// </summary>
    private void CloseSubmenu(Gui gui, Popup submenu, int depth)
    {
        // Removes this depth and every deeper one. Deeper popups that are left open are closed by
        // their own level's reconciliation.
        _openPath.RemoveRange(depth, _openPath.Count - depth);
        submenu.Close(false);
        gui.State.CurrentFocusNavigationScope.SetActive();
    }

    public static void DrawDefault(Gui gui, in ContextMenuEntry entry, LayoutNode before, LayoutNode after, bool hovered)
    {
        using (before.Enter())
            gui.DrawIcon(entry.Icon ?? Icons.Default, 12);

        using (after.Enter())
        {
            gui.DrawShortcut(entry.Shortcut);
            // The pin shows only for entries that carry both a command key and a pins setting.
            if (entry is { CommandKey: { } commandKey, Pins: { } pins })
                DrawPinToggle(gui, pins, commandKey, hovered);
            if (entry.Children is not null)
            {
                gui.DrawIcon(Icons.ChevronRight, 12, Colors.TextMuted);
            }
        }
    }

    /// <summary>
    /// A pressable pin in a context-menu row's shortcut column: filled (accent-colored) when the
    /// command is pinned, shown only on hover otherwise. Clicking it toggles the pin; like
    /// clicking a submenu parent, it leaves the menu open.
    /// </summary>
    public static void DrawPinToggle(Gui gui, SettingKey<string[]> pins, string commandKey, bool rowIsHovered)
    {
        var isPinned = PinnedCommands.IsPinned(pins, commandKey);
        if (!isPinned && !rowIsHovered)
            return;
        var node = gui.DrawIcon(
            Icons.Pin,
            12,
            isPinned ? Colors.AccentText : Colors.TextPlaceholder
        );
        var interactable = node.GetInteractable();
        gui.AddTooltip(node, new(isPinned ? UiText.Unpin : UiText.Pin, default));
        if (interactable.OnHover())
            gui.SetCursor(PgCursor.Hand);
        if (interactable.OnClick(MouseButtons.Left))
            PinnedCommands.Toggle(pins, commandKey);
    }
}
