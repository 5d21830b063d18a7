/*
 * An always-visible context command that deletes the selected root entities in selection order,
 * with one DeleteObj call per object.
 */
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class DeleteCommand : IContextCommand<RootEntity>
{
    public string GetTitle()
    {
        return (string)UiText.Delete;
    }

    public Availability IsAvailable(RootEntity[] objs, CommandContext context)
    {
        return Availability.Visible;
    }

    public Task Execute(RootEntity[] objs, CommandContext context)
    {
        // Each object is deleted through the DbSession it carries itself, not through a single
        // shared session.
        foreach (var obj in objs)
            obj.DbSession.DeleteObj(obj.ObjId);
        return Task.CompletedTask;
    }

    public string? IconName => "Trash";
}
