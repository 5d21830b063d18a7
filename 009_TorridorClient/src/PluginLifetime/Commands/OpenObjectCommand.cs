/*
 * A context command that opens one selected root entity in the workspace with default options; it
 * is hidden unless exactly one entity is selected.
 */
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

internal class OpenObjectCommand : IContextCommand<RootEntity>
{
    private readonly ProjectScope _projectScope;

    public OpenObjectCommand(ProjectScope projectScope)
    {
        _projectScope = projectScope;
    }

    public Availability IsAvailable(RootEntity[] entities, CommandContext context)
    {
        return entities.Length == 1
            ? Availability.Visible
            : Availability.Hidden;
    }

    public Task Execute(RootEntity[] entities, CommandContext context)
    {
        // Only the first entity is used, which matches IsAvailable showing the command only for
        // exactly one entity.
        _projectScope.Workspace.Open(entities[0]);
        return Task.CompletedTask;
    }

    public string GetTitle()
    {
        return (string)UiText.Open;
    }

    public string? IconName => "Open";
}
