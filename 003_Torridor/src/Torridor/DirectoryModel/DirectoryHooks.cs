using Torridor.Data.PluginInterfaces;
using Torridor.DirectoryModel.Entities;

namespace Torridor.DirectoryModel;

// The plugin's behaviours on projects: a save action filling in a new project's shorthand
// and color, and a validator warning about a project without members.
internal sealed class DirectoryHooks : ISharedPlugin
{
    /// <summary>
    /// Both hooks apply to Project only.
    /// </summary>
    public void Configure(SharedConfigureContext ctx)
    {
        ctx.RegisterSaveAction(new ProjectSaveAction());
        ctx.RegisterValidator(new ProjectValidator());
    }
}
