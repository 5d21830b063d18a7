/*
 * Search tab over objects of the root entity type. Each frame it reads shortcuts when focused,
 * then draws the search bar and filters, which fill the result set. Next come a header with the
 * result count and a button that opens the current query as a full list, and then the result list.
 * Up and down movement can come from shortcuts or from the search input, and the input's value
 * wins when it is nonzero. When the search shows nothing, only the empty state is drawn.
 */
using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Ui.Host;
using System;
using System.Linq;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal class SearchPanel(ProjectScope projectScope) : IPanel
{
    /// <summary>
    /// A fixed address built once from a SearchRoute; GetUri returns it for every instance.
    /// </summary>
    public static readonly string Uri = RouteLinks.Link(new SearchRoute());
    ProjectScope projectScope = projectScope;
    readonly ObjectSet results = new();
    readonly ObjectList resultList = new();
    readonly ObjectSearchBar search = new(RootEntity.TypId);

    public void DrawGui(Gui gui, bool focused)
    {
        var session = projectScope.Session;
        var type = search.Type(session.ModelCollection);
        // +1 for next, -1 for previous, 0 for none; the search input may override it below.
        int move = 0;
        // Shortcuts are read only when this tab has focus, so an unfocused search tab ignores
        // them.
        if (focused)
        {
            ShortcutBindings shortcuts = projectScope.AppScope.Shortcuts;
            if (shortcuts.IsInvoked(gui, ShortcutActions.FocusSearch)) search.RequestFocus();
            if (shortcuts.IsInvoked(gui, ShortcutActions.NextResult)) move = 1;
            if (shortcuts.IsInvoked(gui, ShortcutActions.PreviousResult)) move = -1;
            // Opening in a new tab acts only when exactly one result is selected.
            if (shortcuts.IsInvoked(gui, ShortcutActions.OpenResultInNewTab) && resultList.Selection.Selected.Count == 1)
                ClientData.Open(resultList.Selection.Selected.First(), new OpenOptions { Mode = OpenMode.NewTab });
        }
        gui.CurrentNode.Padding(10).Gap(10);
        using (gui.Node(Size.Expand()).Enter())
        {
            using (gui.Node().Width(Size.Expand()).Gap(10).Enter())
            {
                var input = search.Draw(gui, session, results);
                if (input.Move != 0) move = input.Move;
                search.DrawFilters(gui, session, results);
            }

            if (search.ShowsNothing)
            {
                search.DrawEmptyState(gui, results);
                return;
            }

            using (gui.Node().Width(Size.Expand()).FlowX().Padding(5).ContentAlignY().Gap(5).MarginTop(10).Enter())
            {
                gui.DrawBackgroundRect(Colors.SurfaceSubtle);
                gui.DrawRect(gui.CurrentNode.Rect.TopCenter, gui.CurrentNode.Rect.Width, 1, Colors.DividerStrong);
                using (gui.Node().Width(Size.Expand()).Enter())
                {
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.DrawText(UiText.ResultCount(results.Ids.Length));
                }

                gui.SetTextColor(Colors.TextSecondary);
                // The button is disabled while the results have no query, which is what the
                // null-forgiving Encode call relies on.
                if (GuiControls.IconButtonText(gui, Icons.Open, UiText.ShowInBig, default, results.Query == null))
                    projectScope.Workspace.Open(RouteLinks.Link(new ListRoute(results.Query!.Encode())), gui.OpenModeFromModifiers());
            }
            // The merged move is passed on, so the selection moves whether the key came from a
            // shortcut or from the search field.
            resultList.Draw(gui, session, type, results, move);
        }
    }

    public string GetTitle() => UiText.Search;

    public string GetUri() => Uri;

    public string GetIcon()=> Icons.Search;
}
