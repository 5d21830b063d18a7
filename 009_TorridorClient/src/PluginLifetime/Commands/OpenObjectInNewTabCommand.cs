/*
 * A context command that opens one selected entity in another tab. The background flag given at
 * construction fixes both the title and the open mode. The command is hidden unless exactly one
 * entity is selected.
 */
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

internal class OpenObjectInNewTabCommand : IContextCommand<RootEntity>
{
    private readonly ProjectScope _projectScope;
    private readonly bool _background;

    public OpenObjectInNewTabCommand(ProjectScope projectScope, bool background = false)
    {
        _projectScope = projectScope;
        _background = background;
    }

    public Availability IsAvailable(RootEntity[] entities, CommandContext context)
    {
        return entities.Length != 1
            ? Availability.Hidden
            : Availability.Visible;
    }

    public Task Execute(RootEntity[] entities, CommandContext context)
    {
        // A background value of true maps to OpenMode.New and false maps to OpenMode.NewTab; for
        // example, a constructor call without the flag opens with NewTab.
        _projectScope.Workspace.Open(entities[0],
            new OpenOptions { Mode = _background ? OpenMode.New : OpenMode.NewTab });
        return Task.CompletedTask;
    }

    public string GetTitle()
    {
        return (string)(_background ? UiText.NewTabInBackground : UiText.NewTab);
    }

    public string? IconName => "OpenNew";
}
