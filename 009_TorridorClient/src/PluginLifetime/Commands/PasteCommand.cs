/*
 * A context-menu Paste command that is always greyed out with the UiText.NotImplemented reason and
 * does nothing when executed.
 */
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class PasteCommand : IContextCommand<RootEntity>
{
    public string? IconName => "Paste";

    /// <summary>
    /// Setting CacheableAvailability to false marks the availability result as one that should not
    /// be reused between queries.
    /// </summary>
    public bool CacheableAvailability => false;

    public string GetTitle()
    {
        return (string)UiText.Paste;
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
