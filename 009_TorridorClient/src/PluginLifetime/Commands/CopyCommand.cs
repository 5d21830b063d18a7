/*
 * A context-menu Copy command for root entities. It is always offered greyed out, with the
 * UiText.NotImplemented text as its reason, and running it completes at once with no effect.
 */
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class CopyCommand : IContextCommand<RootEntity>
{
    public string? IconName => "Copy";

    public string GetTitle()
    {
        return (string)UiText.Copy;
    }

    public Availability IsAvailable(RootEntity[] objs, CommandContext context)
    {
        return Availability.GreyedOut((string)UiText.NotImplemented);
    }

    public Task Execute(RootEntity[] objs, CommandContext context)
    {
        return Task.CompletedTask;
    }
}
