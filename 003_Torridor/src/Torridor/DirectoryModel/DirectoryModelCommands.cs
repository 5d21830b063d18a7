/*
 * Declares three restricted, built-in Directory commands as shared static values: creating users,
 * managing users and creating projects. A plugin's Configure then registers all three with the
 * host.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.DirectoryModel;

public static class DirectoryModelCommands
{
    public static readonly CommandDeclaration CreateUsers = new()
    {
        Key = "Directory::CreateUsers",
        Name = "Create users",
        Icon = "Plus",
        Restricted = true,
        BuiltIn = true,
    };

    public static readonly CommandDeclaration ManageUsers = new()
    {
        Key = "Directory::ManageUsers",
        Name = "Manage users",
        Icon = "Edit",
        Restricted = true,
        BuiltIn = true,
    };

    public static readonly CommandDeclaration CreateProjects = new()
    {
        Key = "Directory::CreateProjects",
        Name = "Create projects",
        Icon = "Plus",
        Restricted = true,
        BuiltIn = true,
    };
}

// Tells the host the Directory commands exist.
internal sealed class DirectoryModelCommandDeclarations : ISharedPlugin
{
    /// <summary>
    /// Registers the very instances held in DirectoryModelCommands, so the declarations the host
    /// knows are these same objects.
    /// </summary>
    public void Configure(SharedConfigureContext ctx)
    {
        ctx.RegisterCommand(DirectoryModelCommands.CreateUsers);
        ctx.RegisterCommand(DirectoryModelCommands.ManageUsers);
        ctx.RegisterCommand(DirectoryModelCommands.CreateProjects);
    }
}
