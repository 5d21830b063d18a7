/*
 * Closes a scroll view's layout scope and then draws its scroll bars. Dispose first disposes the
 * stored node scope, then draws the bars. For each axis whose bar arguments are available, it gets
 * interactables for the track and handle, applies input, and draws the handle with a colour that
 * eases toward the hover colour.
 */
using RalnoNia;

namespace Torridor.Ui.Controls;

public struct ScrollViewScope : System.IDisposable
{
    public EnteredLayoutNodeScope NodeScope;
    public ScrollView ScrollView;
    public Gui Gui;

    public void Dispose()
    {
        NodeScope.Dispose();

        // Draw scroll bars after children
        DrawScrollBars(Gui, ScrollView);
    }

    /// <summary>
    /// Both bars are built inside one named data scope. An axis whose Try call returns false is
    /// skipped entirely, so it gets no interactables, input or drawing.
    /// </summary>
    private static void DrawScrollBars(Gui gui, ScrollView sv)
    {
        using (var _ = gui.EnterDataScope("ScrollBarScope"))
        {
            if (sv.TryGetVerticalScrollBarArgs(
                thickness: 8,
                out ControlCore.ScrollBarArgs vScrollbarArgs,
                sv.Args.VerticalBarVisibility,
                minHandleSize: 24))
            {
                Interactable vInter = gui.GetInteractable(vScrollbarArgs.TrackRect);
                Interactable vScrollInter = gui.GetInteractable(vScrollbarArgs.HandleRect);
                // The arguments are passed by ref, so input handling can change them, and the
                // handle drawn below uses the resulting HandleRect.
                sv.HandleVerticalScrollBarInput(gui, ref vScrollbarArgs, vInter, vScrollInter);

                // Draw vertical scrollbar
                float vhoverT = Motion.Ease(gui, vScrollInter.OnAny(Interactions.Hover | Interactions.Drag) ? 1 : 0);
                using var vDrawBuilder = gui.DrawSdRect(vScrollbarArgs.HandleRect, CornerRadius: 3);
                // The eased value blends the thumb colours: 0 gives ScrollbarThumb and 1 gives
                // ScrollbarThumbHover. Its target is 1 while the handle is hovered or dragged,
                // else 0.
                vDrawBuilder.SolidColor(PgColor.Lerp(Colors.ScrollbarThumb, Colors.ScrollbarThumbHover, vhoverT));
            }

            // The horizontal bar uses the same thickness, minimum handle size and corner radius as
            // the vertical one.
            if (sv.TryGetHorizontalScrollBarArgs(
                thickness: 8,
                out ControlCore.ScrollBarArgs hScrollbarArgs,
                sv.Args.HorizontalBarVisibility,
                minHandleSize: 24))
            {
                Interactable hInter = gui.GetInteractable(hScrollbarArgs.TrackRect);
                Interactable hScrollInter = gui.GetInteractable(hScrollbarArgs.HandleRect);
                sv.HandleHorizontalScrollBarInput(gui, ref hScrollbarArgs, hInter, hScrollInter);

                // Draw horizontal scrollbar
                float hhoverT = Motion.Ease(gui, hScrollInter.OnAny(Interactions.Hover | Interactions.Drag) ? 1 : 0);
                using var hDrawBuilder = gui.DrawSdRect(hScrollbarArgs.HandleRect, CornerRadius: 3);
                hDrawBuilder.SolidColor(PgColor.Lerp(Colors.ScrollbarThumb, Colors.ScrollbarThumbHover, hhoverT));
            }
        }
    }
}
