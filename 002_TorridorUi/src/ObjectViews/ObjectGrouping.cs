/*
 * Shows a button that names the grouping levels of an object set's query. The button opens a menu
 * that appends a level or clears all of them, and a helper draws the collapsible header row of
 * each cluster. Each menu action replaces query.Groups with a new array and then calls
 * QueryMightHaveChanged. Draw compares that array by reference against the one it last labelled,
 * so a replacement is what rebuilds the button text.
 */
using Torridor.BaseModel;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// Breaks an object view into a hierarchy of progressively smaller clusters
/// based on object field values.
/// </summary>
internal sealed class ObjectGrouping {
    /// <summary>
    /// The Groups array that _text was built from, compared by reference. A new array triggers a
    /// rebuild, but editing elements of the same array in place does not.
    /// </summary>
    GroupLevel[]? _textFor;
    string _text = "";

    public void Draw(Gui gui, DbSession session, EntityDefinition entity, ObjectSet set) {
        var query = set.Query;
        // A tree-shaped query gets no grouping button at all.
        if (query.TreeId != null) return;

        // Remade when the grouping changes.
        if (_textFor != query.Groups) {
            _textFor      = query.Groups;
            _text         = query.Groups.Length == 0
                ? BaseModelText.Group
                : UiText.GroupedBy(LevelNames(session.ModelCollection, query.Groups));
        }

        gui.SetTextColor(Colors.TextSecondary);
        if (GuiControls.IconButtonText(gui, Icons.Layout, _text, default)) OpenMenu(gui, entity, set);
    }

    static void OpenMenu(Gui gui, EntityDefinition entity, ObjectSet set) {
        var query = set.Query;
        GuiControls.OpenContextMenu(gui, menu => {
            menu.Add(UiText.AddGroupLevel, Icons.Plus, () => {
                // Lists only groupable fields that no level already uses, so a field appears at
                // most once in the path.
                var options = entity.GetAllFields()
                    .Where(CanGroupBy)
                    .Where(field => !query.Groups.Any(level => level.FieldId == field.Id))
                    .ToArray();
                _ = ClientData.Run(UiText.GroupBy, async () => {
                    var field = await ClientData.PickFromList(UiText.GroupBy, options,
                        x => x.Label, x => x.TypeIcon);
                    // Null means the pick was dismissed, and the query is left unchanged.
                    if (field == null) return;

                    // Builds a new array with the field as the innermost level, which is also how
                    // Draw notices the change.
                    query.Groups = [.. query.Groups, new GroupLevel { FieldId = field.Id }];
                    set.QueryMightHaveChanged();
                });
            });
            if (query.Groups.Length != 0)
                menu.Add(UiText.RemoveGrouping, Icons.Cross,
                    () => { query.Groups = []; set.QueryMightHaveChanged(); });
        });
    }

    /// <summary>A grouping path written out from its subsequent levels.</summary>
    public static string LevelNames(Data.Model.ModelCollection model, GroupLevel[] groups) =>
        string.Join(" › ", groups.Select(level =>
            model.TryGetById(level.FieldId, out IField? field) ? field.Label : "?"));

    /// <summary>
    /// Plain fields and references to at most one object can be grouped by.
    /// </summary>
    public static bool CanGroupBy(IField field) =>
        field is FieldDefinition or ReferenceField { RefType: not RefType.Multiple };

    /// <summary>
    /// Draws a cluster's header, shared by every view that can be showing one.
    /// </summary>
    public static void DrawGroupHeader(
        Gui gui, DbSession session, LayoutNode node, ObjectSet set, ObjectSetRow row
    ) {
        // Indents by nesting depth, 16 pixels per level on top of 10. For example, a depth-2
        // header starts its content 42 pixels in.
        using var _ = node
            .Name("group-header")
            .Width(Size.Expand())
            .Height(30)
            .FlowX()
            .PaddingLeft(10 + row.Depth * 16)
            .Gap(6)
            .ContentAlignY()
            .Enter();

        var interactable = gui.CurrentNode.GetInteractable();
        var rect         = gui.CurrentNode.Rect;

        // Clicking a header collapses or expands its cluster.
        gui.DrawBackgroundRect(interactable.OnHover() ? Colors.SurfaceHover : Colors.SurfaceSubtle);
        // A one-pixel divider along the header's bottom edge separates consecutive rows.
        gui.DrawRect(rect.X, rect.Bottom - 1, rect.Width, 1, Colors.Divider);

        // The row's index is the same cluster index that GroupLabel and GroupCount take below.
        if (interactable.OnClick()) set.Toggle(row.Index);

        Icons.DrawIcon(gui, row.Expanded ? Icons.ChevronDown : Icons.ChevronRight,
            10, Colors.TextMuted);
        gui.SetWordWrap(WordWrap.WordOrCharacter);
        gui.SetTextSize(12);
        gui.SetTextFont(Fonts.FontSemiBold);
        gui.SetTextColor(Colors.TextHeader);
        // When the cluster's value may not be shown, redacted comes back true and a no-access chip
        // replaces the label.
        string label = set.GroupLabel(session, row.Index, out bool redacted);
        if (redacted) NoAccessChip.Draw(gui);
        else          gui.DrawText(label);

        gui.SetTextFont(Fonts.FontRegular);
        gui.SetTextColor(Colors.TextHint);
        // The cluster's object count follows in lighter regular text.
        gui.DrawText(set.GroupCount(row.Index).ToString());
    }
}
