using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>
/// The commands the platform declares, all restricted:
///  - <see cref="EditModel"/>: the model editor and its import/export;
///  - <see cref="ManageMembers"/>: creating and editing users, roles and projects;
///  - <see cref="ManageAccess"/>: rules, members, roles and locks;
///  - <see cref="DownloadBackup"/>: the backup export;
///  - <see cref="ViewHistory"/>: the changes page of one object (on
///    <see cref="Entities.RootEntity"/>, so it covers all types).
/// </summary>
public static class BaseModelCommands
{
    /// <summary>
    /// Each key carries the "BaseModel::" prefix and must stay unchanged, because stored rules and
    /// pins refer to commands by key.
    /// </summary>
    public static readonly CommandDeclaration EditModel = new()
    {
        Key = "BaseModel::EditModel",
        Name = "Edit model and plugins",
        Icon = "Graph",
        Restricted = true,
        BuiltIn = true,
    };

    public static readonly CommandDeclaration ManageMembers = new()
    {
        Key = "BaseModel::ManageMembers",
        Name = "Manage members",
        Icon = "Edit",
        Restricted = true,
        BuiltIn = true,
    };

    public static readonly CommandDeclaration ManageAccess = new()
    {
        Key = "BaseModel::ManageAccess",
        Name = "Manage roles and access",
        Icon = "Locked",
        Restricted = true,
        BuiltIn = true,
    };

    public static readonly CommandDeclaration DownloadBackup = new()
    {
        Key = "BaseModel::DownloadBackup",
        Name = "Download backup",
        Icon = "Download",
        Restricted = true,
        BuiltIn = true,
    };

    /// <summary>
    /// The bound type is RootEntity, so the command applies to objects of every type.
    /// </summary>
    public static readonly CommandDeclaration ViewHistory = new()
    {
        Key = "BaseModel::ViewHistory",
        Name = "View history",
        Icon = "Time",
        BoundType = Entities.RootEntity.TypId,
        Restricted = true,
        BuiltIn = true,
    };
}

/// <summary>A plugin that declares the built-in <see cref="BaseModelCommands"/>.</summary>
internal sealed class BaseModelCommandDeclarations : ISharedPlugin
{
    /// <summary>
    /// Registers every built-in command; a declaration left out here is unknown to rules and pins
    /// even though the field exists.
    /// </summary>
    public void Configure(SharedConfigureContext ctx)
    {
        ctx.RegisterCommand(BaseModelCommands.EditModel);
        ctx.RegisterCommand(BaseModelCommands.ManageMembers);
        ctx.RegisterCommand(BaseModelCommands.ManageAccess);
        ctx.RegisterCommand(BaseModelCommands.DownloadBackup);
        ctx.RegisterCommand(BaseModelCommands.ViewHistory);
    }
}
