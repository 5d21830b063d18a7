using System;
using System.Collections.Generic;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using GuiControls = Torridor.Ui.Controls.GuiControls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// Renders an object outline: a nested hierarchy of objects, with optional
/// expand/collapse. Drag and drop editing lives in <see cref="ObjectTreeEditor"/>.
/// </summary>
internal sealed class ObjectOutline
{
    /// <summary>
    /// Rows have a fixed height, which the clipped list iterator needs to work out which rows fall
    /// in view.
    /// </summary>
    private const float RowHeight = 28f;
    private const float IndentWidth = 14f;
    private const float ExpanderWidth = 14f;

    /// <summary>Whether to render full content height (true) or scroll with max height (false).</summary>
    public bool FitContent;
    public bool Editable = true;

    /// <summary>The outline's selection.</summary>
    public readonly ObjectSelection Selection = new();

    /// <summary>Drag and drop for the rows.</summary>
    public readonly ObjectTreeEditor Editor = new();

    private readonly InlineEditor _inlineEditor = new();

    /// <summary>Called when a row is opened, with the chosen open mode.</summary>
    public Action<Guid, OpenMode>? Open;

    /// <summary>
    /// Whether a row's object can be opened. When null, every row opens as long
    /// as <see cref="Open"/> is set. A row that doesn't open toggles its
    /// expansion on a double click instead.
    /// </summary>
    public Func<Guid, bool>? Opens;

    /// <summary>Resolves a row's icon. When null, <see cref="Icons.Default"/> is
    /// used.</summary>
    public Func<Guid, string>? IconOf;

    /// <summary>
    /// Opens a row's context menu. The row is selected before this runs.
    /// When null, right-click does nothing.
    /// </summary>
    public Action<Gui, ObjectSetRow>? OpenMenu;

    /// <summary>Called on F2 with the selection's anchor, to rename it.</summary>
    public Action<Gui, Guid>? Rename;

    /// <summary>Whether a top-level row is a section header of a sectioned list.
    /// When set, deeper rows are indented one level less.</summary>
    public Func<Guid, bool>? IsSection;

    /// <summary>Adds an object to a section's group. When set, section headers
    /// show an add button.</summary>
    public Action<Gui, Guid>? AddToSection;

    // Section headers met so far; each is expanded once, the first time it is seen.
    private readonly HashSet<Guid> _seenSections = [];

    /// <summary>Begins inline editing of <paramref name="edit"/>'s object's name,
    /// replacing its row label with a text field.</summary>
    public void BeginInlineEdit(Gui gui, InlineEdit edit)
    {
        // The renamed object becomes the selection.
        Selection.Select(edit.ObjId);
        _inlineEditor.Begin(gui, edit);
    }

    public void Draw(Gui gui, DbSession session, ObjectSet set)
    {
        // The set is brought up to date before any row index is read, so counts and rows match in
        // this pass.
        set.Update(session);

        LayoutNode outlineNode = gui.Node()
            .Name("object-outline")
            .Width(Size.Expand());

        if (!FitContent)
            outlineNode.Height(Size.Expand());

        using (outlineNode.Enter())
        {
            // A drag payload carried onto the outline keeps it enabled.
            if (Editable && set.IsTree && Editor.TakesActivePayload(gui))
                gui.SetGuiEnabled();

            // The rect is taken before the rows are laid out; the background handler uses it to
            // tell drops outside the rows.
            PgRect outlineRect = gui.CurrentNode.Rect;
            Interactable interactable =
                gui.CurrentNode.GetInteractable()
                   .MakeFocusable();

            // Focus returns to the outline once an inline edit has ended.
            if (_inlineEditor.TakeReturnFocus())
                interactable.RequestFocus();

            // A click anywhere in the outline focuses it, while its navigation
            // scope is active.
            if (interactable.OnChildAny(Interactions.MouseClick) &&
                gui.State.CurrentFocusNavigationScope.IsActive())
            {
                interactable.RequestFocus();
            }

            // F2 renames only an anchor that is visible and not already being edited.
            if (interactable.HasFocus() &&
                interactable.OnKeyDown(Key.F2) &&
                Rename is not null &&
                !_inlineEditor.IsEditing(Selection.Anchor) &&
                set.VisibleIndexOf(Selection.Anchor) >= 0)
            {
                Rename(gui, Selection.Anchor);
            }

            // Section headers met for the first time this pass, expanded once
            // the rows are drawn.
            List<Guid>? newSections = null;

            if (FitContent)
            {
                using (gui.Node().Width(Size.Expand()).Enter())
                    DrawRows(ref gui, session, set, ref newSections);
            }
            else
            {
                using ScrollViewScope scope = GuiControls.EnterScrollView(
                    gui,
                    gui.Node()
                       .Width(Size.Expand())
                       .MaxHeight(Size.Expand()));

                DrawRows(ref gui, session, set, ref newSections);
            }

            // Another pass is requested so the rows revealed by expanding the sections get drawn.
            if (newSections is not null)
            {
                foreach (Guid section in newSections)
                    set.SetObjectExpanded(section, true);
                Drawing.RequestPass(gui, "sections opened");
            }

            // The background, last: input outside the rows.
            if (Editable && set.IsTree)
                Editor.HandleBackground(gui, session, set, outlineRect, interactable.OnHover() || interactable.OnChildAny(Interactions.Hover));
        }

        // The ghost is drawn outside the outline's node, so it isn't clipped to the outline.
        if (Editable)
            Editor.DrawGhost(gui, session);
    }

    /// <summary>
    /// A section header row of a sectioned list: its name, an optional add
    /// button and a disclosure. A click selects the header and folds (or
    /// unfolds) its group.
    /// </summary>
    private void DrawSectionHeader(Gui gui, DbSession session, ObjectSet set,
                                   Interactable actable, in ObjectSetRow row)
    {
        Guid objId = row.ObjId;

        // A click selects the header and folds or unfolds it even without children, unlike
        // ordinary rows.
        if (!actable.IsDragging() && actable.OnClick())
        {
            Selection.Select(objId);
            set.ToggleObject(objId);
        }

        if (actable.OnContextClick())
        {
            Selection.Select(objId);
            OpenMenu?.Invoke(gui, row);
        }

        using (gui.Node()
                  .Width(Size.Expand())
                  .MinWidth(0)
                  .Height(Size.Expand())
                  .FlowX()
                  .ContentAlignY(0.5f)
                  .Enter())
        {
            gui.SetClipRect(gui.CurrentNode.Rect);
            gui.SetWordWrap(WordWrap.None);

            if (_inlineEditor.IsEditing(objId))
            {
                _inlineEditor.Draw(gui, session);
                // Returning here skips the add button and the chevron while the header is being
                // renamed.
                return;
            }

            // A section header shows its group's name in a muted tone.
            ObjLookup<RootEntity> headerRec = session.LookupObj<RootEntity>(objId);

            gui.SetTextFont(Fonts.FontMedium);
            gui.SetTextSize(12f);
            gui.SetTextColor(ref Colors.TextMuted);
            gui.DrawText(headerRec.Presence == ObjPresence.Present ? headerRec.Value!.DisplayName : ObjPresenceText.AbsentText(headerRec.Presence));
        }

        // The add button sits beside the header text.
        if (AddToSection is not null &&
            GuiControls.IconButton(gui, Icons.Plus,
                                   tooltip: default, size: 22f))
        {
            AddToSection(gui, objId);
        }

        using (gui.Node(width: ExpanderWidth, height: Size.Expand())
                  .ContentAlign(0.5f)
                  .Enter())
        {
            Icons.DrawIcon(gui, row.Expanded ? Icons.ChevronDown : Icons.ChevronRight, 10f, Colors.TextMuted);
        }
    }

    /// <summary>
    /// Whether <paramref name="row"/> is a section header of a sectioned
    /// list: a top-level row that <see cref="IsSection"/> accepts.
    /// </summary>
    private bool IsSectionRow(in ObjectSetRow row) =>
        row.Depth == 0 && (IsSection?.Invoke(row.ObjId) ?? false);

    /// <summary>Draws one visible row: its cell, interaction, and chrome.</summary>
    private void DrawRow(Gui gui, DbSession session, LayoutNode node, ObjectSet set, ObjectSetRow row)
    {
        Guid objId = row.ObjId;
        bool sectionHeader = IsSectionRow(in row);

        // With sections, a section header sits at depth 0 and its members at depth 1 start flush,
        // so depth 1 gives no indent and depth 3 gives 2 × 14 = 28.
        float indent = (IsSection is not null && row.Depth > 0 ? row.Depth - 1 : row.Depth) * IndentWidth;

        using (node.Name("row")
                   .Width(Size.Expand())
                   .Height(RowHeight)
                   .FlowX()
                   .PaddingLeft(6f + indent)
                   .PaddingRight(6f)
                   .Gap(6f)
                   .ContentAlignY(0.5f)
                   .Enter())
        {
            Interactable actable = gui.CurrentNode.GetInteractable();
            PgRect rowRect = gui.CurrentNode.Rect;
            bool isHovering = actable.OnHover() || actable.OnChildAny(Interactions.Hover);

            // Selection and hover background.
            if (Selection.Contains(objId))
                gui.DrawSdBackgroundRect(4f).SolidColor(Colors.AccentSubtle);
            else if (isHovering)
                gui.DrawSdBackgroundRect(4f).SolidColor(Colors.SurfaceHover);

            if (Editable && set.IsTree)
            {
                // An ordering field switches drag and drop to positional drops between rows, which
                // need the indent to read the drop depth.
                if (Editor.PositionField != Guid.Empty)
                    Editor.HandleOrderedRow(gui, session, set, actable, rowRect, in row, isHovering, indent, IndentWidth);
                else
                    Editor.HandleRow(gui, session, set, actable, rowRect, objId, isHovering);
            }

            // Editor input runs before this early return, so section headers still take part in
            // drag and drop.
            if (sectionHeader)
            {
                DrawSectionHeader(gui, session, set, actable, in row);
                return;
            }

            // When Opens is null, any row opens as long as Open is set.
            bool opens = Open is not null && (Opens is null || Opens(row.ObjId));

            // Clicks that end a drag neither select nor open the row.
            if (!actable.IsDragging() &&
                actable.OnOpenClick(gui, out OpenMode text))
            {
                // The click makes the row current, then opens it where it can.
                Selection.Select(objId);

                // Open can't be null here, because opens is only true when it is set.
                if (opens)
                    Open!(objId, text);
            }

            // A row that doesn't open toggles its expansion on a double click.
            if (!opens &&
                row.HasChildren &&
                !actable.IsDragging() &&
                actable.OnClick(2, MouseButtons.Primary))
            {
                // Only rows with children toggle, so a double click on a leaf that can't be opened
                // does nothing.
                set.ToggleObject(row.ObjId);
            }

            if (actable.OnContextClick())
            {
                Selection.Select(objId);
                OpenMenu?.Invoke(gui, row);
            }

            ObjLookup<RootEntity> lookup = session.LookupObj<RootEntity>(objId);
            RootEntity? item;

            if (lookup.Presence == ObjPresence.Present)
            {
                item = lookup.Value;
            }
            else
            {
                // An absent object draws dimmed, beside the expander's space.
                gui.Node(width: ExpanderWidth, height: Size.Expand());

                gui.SetTextSize(13f);
                gui.SetTextColor(ref Colors.TextMuted);
                gui.DrawText(ObjPresenceText.AbsentText(lookup.Presence));
                return;
            }

            // The expander cell is always laid out, even without children, so icons line up across
            // sibling rows.
            using (gui.Node(width: ExpanderWidth, height: Size.Expand())
                      .ContentAlign(0.5f)
                      .Enter())
            {
                if (row.HasChildren)
                {
                    Interactable expanderHit = gui.CurrentNode.GetInteractable();

                    if (expanderHit.OnHover())
                        gui.SetCursor(PgCursor.PointingHand);

                    // The expander's own click also reaches the row, which selects it, so a click
                    // on the expander both toggles and selects.
                    if (expanderHit.OnClick())
                        set.ToggleObject(row.ObjId);

                    Icons.DrawIcon(gui, row.Expanded ? Icons.ChevronDown : Icons.ChevronRight, 10f, Colors.TextMuted);
                }
            }

            // A row whose linked object can't be read says so in a tooltip.
            if (row.Unreadable)
                GuiControls.AddTooltip(gui, gui.CurrentNode,
                                       new Tooltip(UiText.NoAccessToLinkedObject));

            Icons.DrawIcon(gui, IconOf?.Invoke(objId) ?? Icons.Default, 14f,
                           row.Unreadable ? Colors.TextDisabled : Colors.TextSecondary);

            using (gui.Node()
                      .Width(Size.Expand())
                      .MinWidth(0)
                      .Height(Size.Expand())
                      .FlowX()
                      .ContentAlignY(0.5f)
                      .Enter())
            {
                gui.SetClipRect(gui.CurrentNode.Rect);
                gui.SetWordWrap(WordWrap.None);

                if (_inlineEditor.IsEditing(objId))
                {
                    _inlineEditor.Draw(gui, session);
                    return;
                }

                gui.SetTextSize(13f);
                gui.SetTextColor(row.Unreadable ? Colors.TextDisabled : Colors.TextTitle);
                // item can't be null here, because the absent case returned earlier.
                gui.DrawText(item!.Value.DisplayName);
            }
        }
    }

    /// <summary>The virtualized row listing, shared by both framings. New section
    /// headers met this pass are collected into <paramref name="newSections"/>.</summary>
    private void DrawRows(ref Gui gui, DbSession session, ObjectSet set, ref List<Guid>? newSections)
    {
        // Only the rows inside the clip rect are laid out and drawn.
        foreach ((int index, LayoutNode node) in gui.GetClippedListIterator(set.VisibleCount))
        {
            ObjectSetRow row = set.RowAt(index);
            // Rows of other kinds are skipped, but they still take up their slot in the list.
            if (row.Kind == ObjectSetRowKind.Object)
            {
                // The set only adds an id it hasn't seen before, so each header is opened at most
                // once per outline. A header the user folds later stays folded, and one already
                // expanded when first seen is just recorded.
                if (IsSectionRow(in row) && _seenSections.Add(row.ObjId) && !row.Expanded)
                    (newSections ??= []).Add(row.ObjId);
                DrawRow(gui, session, node, set, row);
            }
        }
    }
}
