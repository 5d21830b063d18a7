/*
 * A context command that copies the ObjId of every selected root entity to the clipboard as one
 * line of text per object; it is always visible.
 */
using Torridor.BaseModel.Entities;
using Torridor.Client.Shared.Ui;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class CopyIdCommand : IContextCommand<RootEntity>
{
    public string GetTitle()
    {
        return (string)UiText.CopyId;
    }

    public Availability IsAvailable(RootEntity[] objs, CommandContext context)
    {
        return Availability.Visible;
    }

    public Task Execute(RootEntity[] objs, CommandContext context)
    {
        // Joining with '\n' puts each id on its own line, so two selected objects give two lines
        // of text and an empty selection copies an empty string.
        GuiExtensions.CopyToClipboard(String.Join('\n', objs.Select(x => x.ObjId)));
        return Task.CompletedTask;
    }
}
