/*
 * A context command that unlinks the selected entities from the list they are shown in, through
 * each object's own session. It is visible only when the context carries a list.
 */
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class RemoveCommand : IContextCommand<RootEntity>
{
    public string GetTitle()
    {
        return (string)UiText.Remove;
    }

    public Availability IsAvailable(RootEntity[] objs, CommandContext context)
    {
        return context.InList is null
            ? Availability.Hidden
            : Availability.Visible;
    }

    public Task Execute(RootEntity[] objs, CommandContext context)
    {
        // Execute checks for the list again, so a call made outside a list ends without effect.
        if (context.InList is not { } list)
            return Task.CompletedTask;
        // Each object is unlinked from the list owner over the list's field, with Field.OtherId
        // naming the opposite side of the link.
        foreach (var obj in objs)
            obj.DbSession.UnlinkAso(list.OwnerId, list.Field.Id, obj.ObjId, list.Field.OtherId);
        return Task.CompletedTask;
    }

    public string? IconName => "Minus";
}
