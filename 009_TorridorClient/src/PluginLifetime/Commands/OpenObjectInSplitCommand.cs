/*
 * A context command that shows one selected entity beside the focused panel in a direction fixed
 * at construction. If a tab panel already exists in that direction, the object opens there in a
 * new tab. Otherwise the focused panel is split and a new TabPanel holding the object's URI fills
 * the new side. The direction also chooses the title and the icon.
 */
using Torridor.BaseModel.Entities;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class OpenObjectInSplitCommand : IContextCommand<RootEntity>
{
    private readonly ProjectScope _projectScope;
    private readonly FocusDirection _direction;

    public OpenObjectInSplitCommand(ProjectScope projectScope, FocusDirection direction)
    {
        _projectScope = projectScope;
        _direction = direction;
    }

    public Availability IsAvailable(RootEntity[] entities, CommandContext context)
    {
        return entities.Length != 1
            ? Availability.Hidden
            : Availability.Visible;
    }

    public Task Execute(RootEntity[] entities, CommandContext context)
    {
        var uri = PanelUri.ObjectUri(entities[0].ObjId);
        var workspace = _projectScope.Workspace;
        var tabPanel = workspace.GetTabPanelInDirection(_direction);
        // Both conditions must hold: a tab panel must exist in that direction and the object URI
        // must resolve to a panel; if either fails, the code falls back to splitting.
        if (tabPanel is not null && (PanelUri.PanelFromUri(uri, _projectScope) is { } panel))
        {
            tabPanel.OpenPanelInNewTab(panel, true);
        }
        else
        {
            var target = workspace.Focused;
            // The new TabPanel is built from the URI, not from a resolved panel, so this path also
            // runs when PanelFromUri returned null.
            workspace.Split(target, _direction, new TabPanel(_projectScope, new[] { uri }));
        }

        return Task.CompletedTask;
    }

    public string GetTitle()
    {
        // Any direction other than Right, Down or Left gets the SplitUp title.
        var title = _direction switch
        {
            FocusDirection.Right => UiText.SplitRight,
            FocusDirection.Down => UiText.SplitDown,
            FocusDirection.Left => UiText.SplitLeft,
            _ => UiText.SplitUp
        };
        return (string)title;
    }

    /// <summary>
    /// Right and Left use the vertical-split icon; every other direction uses the horizontal-split
    /// icon.
    /// </summary>
    public string IconName => _direction switch
    {
        FocusDirection.Right or FocusDirection.Left => "SplitVertically",
        _ => "SplitHorizontally"
    };
}
