/*
 * Draws one object as a card of fixed size: an optional cover, a title line, one labelled line per
 * field and an optional row of badge pills. Height adds up the same constants and parts that Draw
 * lays out, so a caller can size every card of a view before drawing any. An object that can't be
 * found shows only its absence text. Field values go through the field type's table-cell drawing,
 * and reference values show as a comma-joined list of the linked objects' names.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// Draws one object as the card its type's <see cref="CardView"/> gives: the cover, the title, a line per
/// field and a line of badges. Every card of a view has the same height, so card lists can be clipped.
/// </summary>
internal static class ObjectCard
{
    private const float Padding = 10;
    private const float Gap = 6;
    private const float LineHeight = 20;
    private const float LabelWidth = 90;

    /// <summary>
    /// A Field cover takes room only when CoverField is set; any other case gives 0, and Draw then
    /// skips the cover node.
    /// </summary>
    private static float CoverHeight(CardView card) => card.Cover switch
    {
        CardCover.Field when card.CoverField is not null => 120,
        CardCover.Icon => 36,
        _ => 0,
    };

    public static float Height(CardView card)
    {
        // Padding on both sides, the title line, and one line plus gap per field; e.g. two fields,
        // an Icon cover and badges give 20 + 20 + 52 = 92, then + 42 = 134, then + 26 = 160.
        var height = 2 * Padding + LineHeight + card.Fields.Length * (LineHeight + Gap);
        if (CoverHeight(card) > 0)
            height += CoverHeight(card) + Gap;
        if (card.Badges.Length > 0)
            height += LineHeight + Gap;
        return height;
    }

    /// <summary>Fills the current node with the card of <paramref name="objId"/>.</summary>
    public static void Draw(Gui gui, DbSession session, Guid objId, CardView card)
    {
        using var _ = gui.Node().Width(Size.Expand()).Height(Size.Expand()).Padding(Padding).Gap(Gap).Enter();
        // Clipping to the card's rect and turning off wrapping keep every line to LineHeight, as
        // Height assumes.
        gui.SetClipRect(gui.CurrentNode.Rect);
        gui.SetWordWrap(WordWrap.None);
        var lookup = session.LookupObj<RootEntity>(objId);
        // An absent object still fills the whole node, so its card keeps the same height as the
        // others.
        if (lookup.Presence != ObjPresence.Found)
        {
            gui.SetTextSize(13);
            gui.SetTextColor(Colors.TextMuted);
            gui.DrawText(ObjPresenceText.AbsentText(lookup.Presence));
            return;
        }

        var obj = lookup.Value!;
        if (CoverHeight(card) > 0)
        {
            using (gui.Node().Width(Size.Expand()).Height(CoverHeight(card)).ContentAlign(0.5f).Enter())
            {
                if (card.CoverField is { } cover)
                    ClientData.Host.Widgets.FieldTypeUi(cover.FieldType).DrawLargePreview(gui, session, objId, cover);
                else
                    GuiControls.DrawObjectIcon(gui, obj, 28);
            }
        }

        using (gui.Node().Width(Size.Expand()).Height(LineHeight).FlowX().Gap(6).ContentAlignY(0.5f).Enter())
        {
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.SetTextSize(13);
            gui.SetTextColor(Colors.TextTitle);
            if (card.Title is { } title)
                DrawValue(gui, session, objId, title);
            else
                gui.DrawText(obj.DisplayName);
            // Resets the font so the field and badge lines below draw in the regular weight.
            gui.SetTextFont(Fonts.FontRegular);
        }

        foreach (var field in card.Fields)
        {
            // A data scope per field id keeps the widget state of each line apart.
            using var scope = gui.EnterDataScope(field.Id.GetHashCode());
            using var line = gui.Node().Width(Size.Expand()).Height(LineHeight).FlowX().Gap(6).ContentAlignY(0.5f).Enter();
            // The label column has a fixed width and its own clip, so a long label can't push the
            // value aside.
            using (gui.Node().Width(LabelWidth).Enter())
            {
                gui.SetClipRect(gui.CurrentNode.Rect);
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextHint);
                gui.DrawText(field.Label);
            }

            gui.SetTextSize(12);
            gui.SetTextColor(Colors.TextSecondary);
            DrawValue(gui, session, objId, field);
        }

        // The badge row is drawn only when there are badges, matching the extra line that Height
        // adds for them.
        if (card.Badges.Length == 0)
            return;
        using (gui.Node().Width(Size.Expand()).Height(LineHeight).FlowX().Gap(4).ContentAlignY(0.5f).Enter())
        {
            foreach (var badge in card.Badges)
            {
                using var scope = gui.EnterDataScope(badge.Id.GetHashCode());
                using var pill = gui.Node().Height(LineHeight).PaddingX(6).FlowX().ContentAlignY(0.5f).Enter();
                gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceSubtle);
                gui.SetTextSize(11);
                gui.SetTextColor(Colors.TextSecondary);
                DrawValue(gui, session, objId, badge);
            }
        }
    }

    /// <summary>A field's value as a table cell shows it; a reference's as the names of its objects.</summary>
    private static void DrawValue(Gui gui, DbSession session, Guid objId, IField field)
    {
        // A FieldDefinition draws through its field type's UI; any other field is treated as a
        // reference list.
        if (field is FieldDefinition definition)
        {
            ClientData.Host.Widgets.FieldTypeUi(definition.FieldType).DrawTableCellValue(gui, session, objId, definition);
            return;
        }

        var names = new List<string>();
        foreach (var target in session.GetAsoValues(objId, field.Id))
        {
            var linked = session.LookupObj<RootEntity>(target);
            // A linked object that can't be found adds its absence text in place of a name.
            names.Add(linked.Presence == ObjPresence.Found
                ? linked.Value!.DisplayName
                : ObjPresenceText.AbsentText(linked.Presence));
        }

        gui.DrawText(string.Join(", ", names));
    }
}
