/*
 * Draws a collection's sort controls: a compact toggle that summarises the active sorts, and a
 * panel that edits a caller-owned List<QuerySort> in place. DrawSorts reports edits through its
 * out flag and returns whether the add link was clicked. PickSort then offers only the sortable
 * fields not already in the list and builds the new sort. SortableFields supplies the field pool
 * for both the panel's drop-downs and PickSort.
 */
using System.Collections.Immutable;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Ui;

/// <summary>The drawing of a sort button and of the sort criteria.</summary>
internal class SortControl
{
    /// <summary>
    /// Computed fields are left out, so they can never be chosen as a sort.
    /// </summary>
    public static FieldDefinition[] SortableFields(EntityDefinition type) {
        return type.GetAllFieldDefinitions()
            .Where(x => !x.IsComputed)
            .ToArray();
    }

    /// <summary>The sort button; <c>Changed</c> when it is clicked.</summary>
    public static Control<bool> DrawSortToggle(Gui gui, ModelCollection model, ReadOnlySpan<QuerySort> sorts, bool open) {
        Interactable input;
        // The outer node fills the row height and centres the 20-pixel pill, which owns the
        // interactable, vertically.
        using (gui.Node().Height(Size.Expand()).PaddingX(4).ContentAlignY(0.5f).Enter()) {
            using (gui.Node().Height(20).PaddingX(5).FlowX().Gap(4).ContentAlign(0.5f).Enter()) {
                input = gui.CurrentNode.GetInteractable();
                bool sorted = sorts.Length > 0;
                // Any active sort shows the accent background, which wins over the hover or open
                // highlight.
                if (sorted) {
                    gui.DrawSdBackgroundRect(radius: 4).SolidColor(Colors.AccentSubtle);
                } else if (open || input.OnHover()) {
                    gui.DrawSdBackgroundRect(radius: 4).SolidColor(Colors.SurfaceHover);
                }

                PgColor color = sorted ? Colors.Accent : Colors.TextMuted;
                Icons.DrawIcon(gui, Icons.Sort, 12, color);
                if (sorted) {
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.SetTextSize(12);
                    gui.SetTextColor(color);
                    // With several sorts only their count is shown. With one sort, its label and
                    // direction arrow are shown only if its field id resolves in the model.
                    if (sorts.Length > 1) {
                        gui.DrawText(sorts.Length.ToString());
                    } else if (model.TryGetById(sorts[0].FieldId, out FieldDefinition? field)) {
                        gui.DrawText(field.Label);
                        Icons.DrawIcon(gui, sorts[0].Descending ? Icons.ArrowDown : Icons.ArrowUp, 10, color);
                    }
                }

                gui.AddTooltip(gui.CurrentNode, new Tooltip(open ? UiText.HideSorting : UiText.Sort));

                // Value and Changed both carry this frame's click; the caller keeps and flips the
                // open state itself.
                bool hook = input.OnClick();
                return new Control<bool> { Value = hook, Changed = hook,
                    ValueInteractable = input,
                    LayoutNode = gui.CurrentNode,
                };
            }
        }
    }

    public static bool DrawSorts(Gui gui, FieldDefinition[] sortable, List<QuerySort> sorts, out bool changed) {
        bool save = false;
        changed = false;
        using (gui.Node().Width(Size.Expand()).Gap(8).Enter()) {
            using (gui.Node().Width(Size.Expand()).Height(20).FlowX().Gap(10).ContentAlignY(0.5f).Enter()) {
                using (gui.Node().Enter()) {
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.SetTextSize(11);
                    gui.SetTextColor(Colors.TextHint);
                    gui.DrawText(UiText.SortHeading);
                }

                using (gui.Node().Width(Size.Expand()).Height(1).Enter()) {
                    Drawing.DrawBackgroundRect(gui, Colors.SurfaceHover);
                }

                // The Clear link is always drawn, but changed is set only when there was something
                // to clear.
                if (gui.Link(UiText.Clear, null, Colors.TextMuted, Colors.TextTitle) && sorts.Count > 0) {
                    sorts.Clear();
                    changed = true;
                }
            }

            // Rows are keyed by FieldId, which the dedupe step below keeps unique within sorts.
            var layout = gui.GetRowList<Guid>();
            // A field change is only recorded during the loop and applied after layout.Apply, so
            // the list isn't restructured while rows are drawn.
            int changedField = -1;
            Guid newField = default;
            using (layout.Begin(gui, 2)) {
                for (int i = 0; i < sorts.Count; i++) {
                    QuerySort sort = sorts[i];
                    using var __ = layout.Row(gui, sort.FieldId, true);
                    using (gui.Node().Width(48).Enter()) {
                        gui.SetTextSize(13);
                        gui.SetTextColor(Colors.TextMuted);
                        gui.DrawText(i == 0 ? UiText.SortBy : UiText.ThenBy);
                    }

                    Control<FieldDefinition?> dropDown = gui.DropDown(new FieldDropDownSource(sortable),
                        FindField(sortable, sort.FieldId), new GuiControls.DropDownOptions { MinWidth = 120, HasIcons = true });
                    dropDown.LayoutNode.Width(Size.Expand());
                    if (dropDown.Changed && dropDown.Value is FieldDefinition field) {
                        changedField = i;
                        newField = field.Id;
                    }

                    gui.SetTextColor(Colors.TextSecondary);
                    if (gui.IconButtonText(sort.Descending ? Icons.ArrowDown : Icons.ArrowUp,
                            sort.Descending ? UiText.Descending : UiText.Ascending)) {
                        // Flipping direction replaces the entry in place, so the count and loop
                        // indices stay the same.
                        sorts[i] = sort with { Descending = !sort.Descending };
                        changed = true;
                    }

                    layout.RemoveButton(gui, UiText.RemoveSort);
                }
            }

            changed |= layout.Apply(sorts);

            // The index is rechecked because Apply may have shrunk the list. Any other sort
            // already on the new field is removed, and the edited entry is found again by IndexOf
            // because that removal can shift it. For example, [A,B,C] with row 2 changed to A
            // becomes [B,A], keeping C's direction.
            if (changedField >= 0 && changedField < sorts.Count && sorts[changedField].FieldId != newField) {
                QuerySort sort = sorts[changedField];
                sorts.RemoveAll(x => x.FieldId == newField);
                sorts[sorts.IndexOf(sort)] = sort with { FieldId = newField };
                changed = true;
            }

            // The add link appears only while at least one sortable field is unused.
            if (sorts.Count < sortable.Length) {
                var add = gui.Link(UiText.AddSort, Icons.Plus);
                add.LayoutNode.PaddingLeft(8).Height(24);
                save = add;
            }
        }

        return save;
    }

    private static FieldDefinition? FindField(FieldDefinition[] fields, Guid id) {
        foreach (FieldDefinition field in fields) {
            if (field.Id == id) return field;
        }

        return null;
    }

    public static async Task<QuerySort?> PickSort(FieldDefinition[] sortable, List<QuerySort> sorts) {
        // Fields already used by a sort are excluded, so a pick can't duplicate one.
        FieldDefinition[] remaining = sortable.Where(field => sorts.All(s => s.FieldId != field.Id)).ToArray();
        var picked = await ClientData.PickFromList(UiText.SortBy, remaining, x => x.Label, x => x.TypeIcon);
        // Returns null when nothing was picked; otherwise the new sort sets only FieldId.
        return picked is null ? null : new QuerySort { FieldId = picked.Id };
    }
}
