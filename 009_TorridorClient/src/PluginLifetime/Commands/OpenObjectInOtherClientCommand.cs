/*
 * A context command that hands one selected entity to the other client held in AppScope. It passes
 * a full web link built from the directory's server, the project id and the object's panel URI.
 * The command is hidden unless exactly one entity is selected and an other client is present.
 */
using Torridor.BaseModel.Entities;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class OpenObjectInOtherClientCommand : IContextCommand<RootEntity>
{
    private readonly ProjectScope _projectScope;

    public OpenObjectInOtherClientCommand(ProjectScope projectScope)
    {
        _projectScope = projectScope;
    }

    public Availability IsAvailable(RootEntity[] entities, CommandContext context)
    {
        return entities.Length != 1 || _projectScope.AppScope.OtherClient == null
            ? Availability.Hidden
            : Availability.Visible;
    }

    public Task Execute(RootEntity[] entities, CommandContext context)
    {
        // The null-forgiving operator relies on IsAvailable hiding the command whenever
        // OtherClient is null.
        _projectScope.AppScope.OtherClient!.Open(WebLink.Full(
            _projectScope.AppScope.Directory.Server, _projectScope.ProjectId,
            PanelUri.ObjectUri(entities[0].ObjId)));
        return Task.CompletedTask;
    }

    public string GetTitle()
    {
        // The title is the other client's name, or an empty string when there is no other client.
        return _projectScope.AppScope.OtherClient?.Name ?? "";
    }

    public string? IconName => "Open";
}
