using RalnoNia;
using Torridor.BaseModel;
using static Torridor.BaseModel.BaseModelCommands;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// The draw steps shared by every block kind.
/// </summary>
internal static class ObjectViewHeader
{
    /// <summary>
    /// Draws the bold title, then either a loading marker or the id count, then any error text
    /// after it.
    /// </summary>
    public static void DrawTitle(Gui gui, DbSession session, string title, ObjectSet set)
    {
        gui.SetTextFont(Fonts.FontSemiBold);
        gui.SetTextSize(15f);
        gui.DrawText(title);
        gui.SetTextFont(Fonts.FontRegular);
        gui.SetTextSize(12f);
        gui.SetTextColor(Colors.TextHint);
        if (set.IsLoading)
        {
            gui.DrawText(UiText.LoadingEllipsis);
        }
        else
        {
            // The count's unit lives in the frame and translates; the number is language-neutral.
            GuiControls.DrawFrameText(gui, session, set.Ids.Length.ToString());
        }

        if (set.Error is { } error)
        {
            gui.SetTextColor(Colors.Error);
            gui.DrawText(error);
        }
    }

    /// <summary>
    /// The secondary-control row: query accent and count. The control counts ids.
    /// </summary>
    public static void DrawControlTitle(Gui gui, DbSession session, string title, ObjectSet set)
    {
        using (gui.Node().FlowX().Height(20f).MaxWidth(Size.Expand()).ContentAlignY(0.5f).Gap(8f).Enter())
        {
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.SetTextSize(12f);
            gui.SetTextColor(Colors.TextLabel);
            using (gui.Node().MaxWidth(Size.Expand()).Enter())
            {
                // Wrapping is on so that the one-line truncation below can take effect.
                gui.SetWordWrap(WordWrap.BasicWrap);
                // A long query accent truncates rather than widening the flow past the pane, where the
                // count must stay visible.
                gui.SetLineTruncation(new(MaxLineCount: 1, Mode: LineTruncationMode.End));
                gui.DrawText(title);
            }

            gui.SetTextFont(Fonts.FontRegular);
            gui.SetTextSize(12f);
            gui.SetTextColor(Colors.TextHint);
            if (set.IsLoading)
            {
                gui.DrawText(UiText.LoadingEllipsis);
            }
            else
            {
                // Until loading finishes the id count would be partial, so the loading marker
                // stands in for it.
                GuiControls.DrawFrameText(gui, session, set.Ids.Length.ToString());
            }

            if (set.Error is { } error)
            {
                gui.SetTextColor(Colors.Error);
                gui.DrawText(error);
            }
        }
    }

    /// <summary>
    /// Creates a new object of the listed type. A type the session may not create gets a disabled control
    /// with a tooltip.
    /// </summary>
    public static void DrawNew(Gui gui, DbSession session, EntityDefinition entity, ObjectSet set)
    {
        // Abstract and link types cannot be created from here, so no button is drawn for them at
        // all.
        if (entity.IsAbstract || entity.IsLink)
        {
            return;
        }

        gui.SetTextColor(Colors.TextSecondary);
        var canCreate = Access.CanCreate(session, entity.Id);
        var control = GuiControls.IconButtonText(
            gui, Icons.Plus, UiText.New,
            canCreate ? default : new Tooltip(BaseModelText.MayNotCreateType), !canCreate);
        if (control)
        {
            // The creation context is taken from the current query, so the new object comes from
            // the block's filter and sources.
            var creation = CreationContext.FromObjectQuery(set.Query, session);
            ClientData.Run(UiText.NewEntity(entity.Label),
                () => ClientData.PickCreateObject(entity, creation));
        }
    }
}
