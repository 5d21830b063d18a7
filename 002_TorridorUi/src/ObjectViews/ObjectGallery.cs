/*
 * Shows a set's visible rows as a gallery. Group rows draw their header, and each run of object
 * rows becomes a wrapping line of fixed-size cards. The set is updated first, and the card height
 * is worked out once per frame from the card view. Clicks go through the shared Selection.
 */
using RalnoNia;
using Torridor.BaseModel.Widgets;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui.Controls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// The set's objects as cards in wrapping lines, each group's header above its cards. Cards select, open
/// and open their context menu as the other views' rows do.
/// </summary>
internal sealed class ObjectGallery
{
    private const float CardWidth = 220;
    private const float Gap = 10;

    public readonly ObjectSelection Selection = new();

    public void Draw(Gui gui, DbSession session, ObjectSet set, CardView card)
    {
        set.Update(session);
        // Every card gets the same height, so the wrapped lines stay even.
        var height = ObjectCard.Height(card);
        using var scroll = GuiControls.EnterScrollView(gui, gui.Node().Width(Size.Expand()).Height(Size.Expand()));
        using var gallery = gui.Node().Name("gallery").Width(Size.Expand()).Gap(Gap).Enter();
        // The hint shows only once loading is done; while the set is loading, the gallery stays
        // empty.
        if (set.VisibleCount == 0 && !set.IsLoading)
        {
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.NothingToShow);
            return;
        }

        var index = 0;
        while (index < set.VisibleCount)
        {
            var row = set.RowAt(index);
            if (row.Kind == ObjectSetRowKind.Group)
            {
                ObjectGrouping.DrawGroupHeader(gui, session, gui.Node(), set, row);
                index++;
                continue;
            }

            // A run of object rows wraps into lines of cards.
            using (gui.Node().Width(Size.Expand()).FlowX().Wrap().Gap(Gap).Enter())
            {
                // This loop advances the same index as the outer loop and stops at the next group
                // row, so the outer loop continues from there.
                for (; index < set.VisibleCount && set.RowAt(index).Kind == ObjectSetRowKind.Object; index++)
                    DrawCard(gui, session, set, set.RowAt(index).ObjId, card, height);
            }
        }
    }

    private void DrawCard(Gui gui, DbSession session, ObjectSet set, Guid objId, CardView card, float height)
    {
        // Scoping by the object's id keeps each card's interactable apart.
        using var scope = gui.EnterDataScope(objId.GetHashCode());
        using var node = gui.Node().Name("gallery-card").Width(CardWidth).Height(height).Enter();
        var interactable = gui.CurrentNode.GetInteractable();
        gui.DrawSdBackgroundRect(6).SolidColor(interactable.OnHover() ? Colors.SurfaceHover : Colors.Surface);
        Selection.HandleClicks(gui, session, set, interactable, objId);
        ObjectCard.Draw(gui, session, objId, card);
        // The border is drawn after the content so it sits on top; a selected card gets a 2-wide
        // focus stroke.
        if (Selection.Contains(objId))
            gui.DrawSdBackgroundRect(6).Stroke(Colors.Focus, 2);
        else
            gui.DrawSdBackgroundRect(6).Stroke(Colors.Border);
    }
}
